/*
 * Parses the adverse-reaction section of a CCDA document, given as an XML string, into public
 * lists that callers read afterwards. GetAdverseReactionsInfo walks component, then section, then
 * either the narrative text block or the entry nodes. Narrative content IDs and texts fill a
 * lookup, list items become allergies with symptoms, and table cells give statuses and reaction
 * titles. Each entry node becomes an Entry that takes a status by its position. A second pass
 * fills missing causative agents and reactions on entry observations from the narrative lookup.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using sydeLor.Model.Allergies;
using sydeLor.Service;
using sydeLor.Service.CCDAObjects;
using System.Xml.Serialization;
using sydeLor.Model;

#endregion

namespace sydeLor.Service.CCDAObjects
{
	public class AdverseReactions
	{
		#region Fields
		/// <summary>
		/// One per entry node, in document order; never cleared, so repeated calls append.
		/// </summary>
		public readonly IList<Entry> Entries = new List<Entry>();

		public readonly IList<string> AdverseReactionTitles = new List<string>();

		/// <summary>
		/// Maps each narrative content ID to its text; Add throws on a repeated ID, which ends the
		/// walk through the outer catch.
		/// </summary>
		private readonly IDictionary<string, string> _narrativeContent = new Dictionary<string, string>();

		public readonly IList<Model.Allergies.Allergy> Allergies = new List<Model.Allergies.Allergy>();

		/// <summary>
		/// Status cell texts in table order; the nth entry node takes the nth status.
		/// </summary>
		private readonly IList<string> _statuses = new List<string>();
		#endregion

		/// <summary>
		/// Returns the text between the first '[' and the next ']' after symptom, matched
		/// case-insensitively; e.g. "Rash: Hives [42]" with "Hives" gives "42". A match at index 0,
		/// no match or no bracket pair gives "".
		/// </summary>
		private string GetSymptomIen(string nodeText, string symptom)
		{
			var symptomKeyIndex = nodeText.IndexOf(symptom, StringComparison.CurrentCultureIgnoreCase);
			if (symptomKeyIndex > 0)
			{
				var startBracket = nodeText.IndexOf('[', symptomKeyIndex);
				var lastbracket = nodeText.IndexOf(']', symptomKeyIndex);
				if (startBracket >= 0 && lastbracket > startBracket)
				{
					return nodeText.Substring(startBracket + 1, lastbracket - (startBracket + 1));
				}
			}

			return "";
		}

		public void GetAdverseReactionsInfo(string xmlContent)
		{
			_statuses.Clear();
			int statusIndex = 0;
			var reqDoc = new XmlDocument();
			// LoadXml sits outside the try, so malformed XML throws to the caller instead of
			// showing a message.
			reqDoc.LoadXml(xmlContent);
			try
			{
				foreach (XmlNode node in reqDoc.ChildNodes)
				{
					if (node.Name == Keys.CcdaXmlNodes.component)
						foreach (XmlNode level1Node in node.ChildNodes)
						{
							if (level1Node.Name == Keys.CcdaXmlNodes.section)
							{
								foreach (XmlNode level2Node in level1Node.ChildNodes)
								{
									#region narrativeText

									if (level2Node.Name == Keys.CcdaXmlNodes.text)
									{
										foreach (XmlNode level3Node in level2Node.ChildNodes)
										{
											if (level3Node.Name == Keys.CcdaXmlNodes.content)
											{
												if (level3Node.Attributes != null)
													_narrativeContent.Add(level3Node.Attributes["ID"].Value, level3Node.InnerText);
											}
											if (level3Node.Name == Keys.CcdaXmlNodes.list)
												foreach (XmlNode itemNode in level3Node.ChildNodes)
												{
													if (itemNode.Name == Keys.CcdaXmlNodes.item)
													{
														var allergy = new Model.Allergies.Allergy
														              	{
														              		SignsAndSymptoms = new List<SignSymptom>()
														              	};
														foreach (XmlNode detailsNode in itemNode.ChildNodes)
														{
															if (detailsNode.Name == Keys.CcdaXmlNodes.content)
															{
																if (detailsNode.Attributes != null)
																{
																	// IDs containing "_R" mark a reaction, which becomes
																	// a symptom; any other content sets the agent, the
																	// last one winning.
																	var isAttribute = detailsNode.Attributes["ID"].Value.Contains("_R");
																	if (isAttribute)
																		allergy.SignsAndSymptoms.Add(new SignSymptom
																		                             	{
																		                             		Name = detailsNode.InnerText,
																		                             		IEN = GetSymptomIen(itemNode.InnerText, detailsNode.InnerText)
																		                             	});
																	else allergy.CausativeAgent = detailsNode.InnerText;
																}
																AdverseReactionTitles.Add(detailsNode.InnerText);
															}
														}
														Allergies.Add(allergy);
													}
												}
											if (level3Node.Name == Keys.CcdaXmlNodes.table)
												foreach (XmlNode tbodyNode in level3Node.ChildNodes)
												{
													if (tbodyNode.Name == Keys.CcdaXmlNodes.tbody)
														foreach (XmlNode trNode in tbodyNode.ChildNodes)
														{
															if (trNode.Name == Keys.CcdaXmlNodes.tr)
																foreach (XmlNode tdNode in trNode.ChildNodes)
																{
																	if (tdNode.Name == Keys.CcdaXmlNodes.td)
																	{
																		// Cells whose upper-cased text equals the Active or
																		// Inactive key are statuses; the unconverted text is
																		// stored.
																		if (tdNode.InnerText.ToUpper() == Keys.RecordStatus.Active ||
																		    tdNode.InnerText.ToUpper() == Keys.RecordStatus.Inactive)
																			_statuses.Add(tdNode.InnerText);
																		foreach (XmlNode contentNode in tdNode.ChildNodes)
																		{
																			if (contentNode.Name == Keys.CcdaXmlNodes.content)
																			{
																				if (contentNode.Attributes != null)
																				{
																					var attributeId = contentNode.Attributes["ID"];

																					// The whole cell text, not just the content node,
																					// becomes a title; break stops one cell adding it
																					// twice.
																					if (attributeId.Value.Contains("reaction"))
																					{
																						AdverseReactionTitles.Add(tdNode.InnerText);
																						break;
																					}
																				}
																			}
																		}
																	}
																}
														}
												}
										}
									}
									#endregion

									if (level2Node.Name == Keys.CcdaXmlNodes.entry)
									{
										// Statuses come from the narrative table, so they pair up
										// only if the text block precedes the entries; with fewer
										// statuses than entries the index goes out of range and
										// the catch ends the walk.
										if (_statuses.Count == 0)
											Entries.Add(new Entry(level2Node, ""));
										else
										{
											Entries.Add(new Entry(level2Node, _statuses[statusIndex]));
											statusIndex++;
										}
									}
								}
							}
						}
				}

			}

			catch (XmlException xe)
			{
				MessageBox.Show(xe.Message);
			}
			catch (Exception ee)
			{
				MessageBox.Show(ee.Message);
			}

			// Runs even after a caught exception, over whatever entries were collected.
			foreach (var entry in Entries)
			{
				foreach (var observation in entry.Observations)
				{
					if (string.IsNullOrEmpty(observation.CausativeAgent))
					{
						if (!string.IsNullOrEmpty(observation.DrugReferenceCode))
						{
							foreach (var dic in _narrativeContent)
							{
								if (observation.DrugReferenceCode == dic.Key)
								{
									observation.CausativeAgent = dic.Value;
									var finder = dic.Key.Split('_');
									// E.g. key "D_ab3" gives reactionKey "ab", then every
									// narrative key containing "ab_R" adds its text to Reaction,
									// comma-joined; a key without '_' throws here, outside the
									// try.
									var reactionKey = finder[1].Substring(0, finder[1].Length - 1); //obtain without last character

									//now loop thru this dictionary to return value for this id
									foreach (var dic1 in _narrativeContent)
									{
										if (dic1.Key.Contains(reactionKey + "_R"))
											if (string.IsNullOrEmpty(observation.Reaction))
												observation.Reaction = dic1.Value;
											else
												observation.Reaction = observation.Reaction + ", " + dic1.Value;

									}
								}
							}
						}
					}
				}
			}
		}
	}
}
