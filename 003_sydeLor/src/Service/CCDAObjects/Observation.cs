/*
 * Builds an allergy observation from one CCDA observation element in a single pass over its child
 * nodes: template id, observation code, coded value, participant drug coding and nested entry
 * relationships. The coded value fills the metadata properties and is then copied into the
 * severity or reaction fields, depending on the observation code or template seen earlier in the
 * same pass. Nested observations are parsed by calling this constructor again, and their severity
 * and reaction values are copied up onto this object.
 */
using System.Collections.Generic;
using System.Xml;

namespace sydeLor.Service.CCDAObjects
{
	/// <summary>
	/// Either the Nature of the Allergy Observation template (2.16.840.1.113883.10.20.22.4.7)
	/// or an Allergy Observation template (2.16.840.1.113883.10.20.22.4.8)
	/// </summary>
	public class Observation
	{
		/// <summary>
		/// Set from the code child and read when the value child is handled, so severity is only
		/// detected if code comes before value in the document; otherwise this is still null at
		/// that point.
		/// </summary>
		private readonly string _observationCode;

		//metadata
		public string Title { get; set; }
		public string TemplateId { get; set; }
		public string Type { get; set; }
		public string Code { get; set; }
		public string CodeSystem { get; set; }
		public string CodeSystemName { get; set; }
		public string DisplayName { get; set; }

		//drugs, food and environmental
		public string DrugCode { get; set; }
		public string CausativeAgent { get; set; }
		public string DrugCodeSystem { get; set; }
		public string DrugCodeSystemName { get; set; }

		//severity
		public string Severity { get; set; }
		public string SeverityCode { get; set; }
		public string SeverityCodeSystem { get; set; }
		public string SeverityCodeSystemName { get; set; }

		//reaction
		public string Reaction { get; set; }
		public string ReactionCode { get; set; }
		public string ReactionCodeSystem { get; set; }
		public string ReactionCodeSystemName { get; set; }

		//drug reference code generated on load
		public string DrugReferenceCode { get; set; }

		//status (status is at the allergy concern level, offered at the observation level as well to support multiple allergy concerns)
		public string Status { get; set; }

		//observations
		public readonly List<Observation> Observations = new List<Observation>();

		/// <summary>
		/// Observation constructor
		/// </summary>
		/// <param name="xml"></param>
		/// <param name="status"></param>
		public Observation(XmlNode xml, string status = "")
		{
			// Status stays null when the argument is empty; a null argument is not accepted,
			// because its Length is read.
			if (status.Length > 0)
				Status = status;

			foreach (XmlNode child in xml)
			{
				// Title takes the node's Value, which holds the text of comment or text nodes and
				// is null for elements.
				if (child.Name == Keys.CcdaXmlNodes.comment)
					Title = child.Value;
				else if (child.Name == Keys.CcdaXmlNodes.templateId)
					TemplateId = child.Attributes[Keys.CcdaXmlNodes.root].Value;
				else if (child.Name == Keys.CcdaXmlNodes.code)
				{
					var codeNode = child.Attributes[Keys.CcdaXmlNodes.code];
					_observationCode = codeNode != null ? child.Attributes[Keys.CcdaXmlNodes.code].Value : "";
				}
				else if (child.Name == Keys.CcdaXmlNodes.value)
				{
					//metadata
					var codeSystemNameNode = child.Attributes[Keys.CcdaXmlNodes.codeSystemName];
					CodeSystemName = codeSystemNameNode != null ? codeSystemNameNode.Value : "";
					var codeSystemNode = child.Attributes[Keys.CcdaXmlNodes.codeSystem];
					CodeSystem = codeSystemNode != null ? codeSystemNode.Value : "";
					var typeNode = child.Attributes[Keys.CcdaXmlNodes.type];
					Type = typeNode == null ? "" : (Type = typeNode.Value);
					var codeNode = child.Attributes[Keys.CcdaXmlNodes.code];
					Code = codeNode != null ? codeNode.Value : "";
					var displayNameNode = child.Attributes[Keys.CcdaXmlNodes.displayName];
					DisplayName = displayNameNode != null ? displayNameNode.Value : "";
					// Severity is filled only when this observation's own code equals the severity
					// code; the reaction check below is separate, so one value could fill both
					// groups.
					if (_observationCode == Keys.CcdaXmlNodes.SevCode)
					{
						Severity = DisplayName;
						SeverityCode = Code;
						SeverityCodeSystem = CodeSystem;
						SeverityCodeSystemName = CodeSystemName;
					}
					//reaction type category observation
					if (TemplateId == Keys.CcdaTemplates.ReactionObservationTemplateId)
					{
						Reaction = DisplayName;
						ReactionCode = Code;
						ReactionCodeSystem = CodeSystem;
						ReactionCodeSystemName = CodeSystemName;
					}
				}
				else if (child.Name == Keys.CcdaXmlNodes.participant)
				{
					foreach (XmlNode node in child.ChildNodes)
					{
						if (node.Name == Keys.CcdaXmlNodes.participantRole)
						{
							foreach (XmlNode _node in node.ChildNodes)
							{
								if (_node.Name == Keys.CcdaXmlNodes.playingEntity)
								{
									foreach (XmlNode __node in _node.ChildNodes)
									{
										if (__node.Name == Keys.CcdaXmlNodes.code)
										{
											// Each attribute of the playing entity's code is
											// matched by name and copied; attributes with other
											// names are skipped, and missing ones leave their
											// property null. The catch rethrows the same
											// exception, so any failure reaches the caller.
											try
											{
												foreach (XmlNode np in __node.Attributes)
												{
													if (np.Name == Keys.CcdaXmlNodes.code)
														DrugCode = __node.Attributes[Keys.CcdaXmlNodes.code].Value;
													else if (np.Name == Keys.CcdaXmlNodes.displayName)
													{
														CausativeAgent =
															__node.Attributes[Keys.CcdaXmlNodes.displayName].Value;
													}
													else if (np.Name == Keys.CcdaXmlNodes.codeSystem)
														DrugCodeSystem = __node.Attributes[Keys.CcdaXmlNodes.codeSystem].Value;
													else if (np.Name == Keys.CcdaXmlNodes.codeSystemName)
														DrugCodeSystemName = __node.Attributes[Keys.CcdaXmlNodes.codeSystemName].Value;
												}

												//if DisplayName is null or empty then look in original text for reference value
												if (string.IsNullOrEmpty(CausativeAgent))
												{
													// When no displayName was found, the originalText
													// reference value is stored with every '#' removed,
													// for example '#a1' becomes 'a1'.
													foreach (XmlNode nc in __node.ChildNodes)
													{
														if (nc.Name == Keys.CcdaXmlNodes.originalText)
														{
															foreach (XmlNode fchild in nc.ChildNodes)
															{
																if (fchild.Name == Keys.CcdaXmlNodes.reference)
																{
																	DrugReferenceCode = fchild.Attributes["value"].Value.Replace("#", "");
																}
															}
														}
													}
												}
											}
											catch { throw; }
										}
									}
								}
							}
						}
					}
				}
				else if (child.Name == Keys.CcdaXmlNodes.entryRelationship)
				{
					foreach (XmlNode node in child.ChildNodes)
					{
						if (node.Name == Keys.CcdaXmlNodes.observation)
						{
							// Nested observations get no status argument, so their Status stays
							// null, and they may nest further in the same way.
							var observation = new Observation(node);
							Observations.Add(observation);

							//break out severity and reaction properties to the allergy itself
							foreach (Observation __observation in Observations)
							{
								// The whole list is rescanned after each addition, so the last
								// nested observation with a non-empty severity, and separately
								// with a non-empty reaction, sets the parent's values and
								// overwrites any set by the parent's own value child.
								if (!string.IsNullOrEmpty(__observation.Severity))
								{
									Severity = __observation.Severity;
									SeverityCode = __observation.SeverityCode;
									SeverityCodeSystem = __observation.SeverityCodeSystem;
									SeverityCodeSystemName = __observation.SeverityCodeSystemName;
								}

								if (!string.IsNullOrEmpty(__observation.Reaction))
								{
									Reaction = __observation.Reaction;
									ReactionCode = __observation.ReactionCode;
									ReactionCodeSystem = __observation.ReactionCodeSystem;
									ReactionCodeSystemName = __observation.ReactionCodeSystemName;
								}
							}
						}
					}
				}
			}
		}
	}
}
