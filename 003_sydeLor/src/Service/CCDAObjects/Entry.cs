/*
 * Reads one CCDA entry node: the act's status code and effective end time, plus each observation
 * inside the act's entryRelationship, which is handed to the Observation constructor.
 */
using System.Collections.Generic;
using System.Xml;

namespace sydeLor.Service.CCDAObjects
{
	public class Entry
	{
		public string EffectiveTime { get; set; }
		public string Status { get; set; }

		public readonly List<Observation> Observations = new List<Observation>();

		/// <summary>
		/// All act children are read, so if there are several, later status and time values replace
		/// earlier ones while observations from every act pile up in one list. The status argument,
		/// not the parsed Status, is what gets passed to each observation.
		/// </summary>
		public Entry(XmlNode xml, string status = "")
		{
			//each instance contains an <act> element, which contains an <entryRelationship> element
			foreach (XmlNode node in xml)
			{
				if (node.Name == Keys.CcdaXmlNodes.act)
				{
					foreach (XmlNode child in node.ChildNodes)
					{
						if (child.Name == Keys.CcdaXmlNodes.statusCode)
						{
							if (child.Attributes != null)
								Status = child.Attributes["code"].Value;
						}
						if (child.Name == Keys.CcdaXmlNodes.effectiveTime)
						{
							foreach (XmlNode _child in child.ChildNodes)
							{
								if (_child.Name == Keys.CcdaXmlNodes.high)
								{
									if (_child.Attributes != null)
										EffectiveTime = _child.Attributes["value"].Value;
								}
							}
						}
						if (child.Name == Keys.CcdaXmlNodes.entryRelationship) //there should be only 1
						{
							foreach (XmlNode _child in child.ChildNodes)
							{
								if (_child.Name == Keys.CcdaXmlNodes.observation)
								{
									if (string.IsNullOrEmpty(status))
										Observations.Add( new Observation(_child));
									else
										Observations.Add( new Observation(_child, status));
								}
							}
						}
					}
				}
			}
		}
	}
}
