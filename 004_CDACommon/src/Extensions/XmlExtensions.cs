/*
 * Reads clinical documents by short paths that ignore namespaces: each step names a child element
 * by its local name ("participant/participantRole/playingEntity/code", "svrl:text"), and in Attr
 * the last step names an attribute, with or without '@' ("routeCode/@displayName", "code",
 * "xsi:type"). A null node finds nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CDACommon.Extensions
{
	public static class XmlExtensions
	{
		/// <summary>Every element the path reaches (an "@name" step reaches an attribute), in document order, as a new list.</summary>
		public static List<XmlNode> Children(this XmlNode me, string path)
		{
			IEnumerable<XmlNode> nodes = me == null ? new XmlNode[0] : new[] { me };
			foreach (var step in path.Split('/'))
				nodes = nodes.SelectMany(n => step.StartsWith("@")
					? n.Attributes?.Cast<XmlNode>().Where(a => a.LocalName == LocalName(step.Substring(1))) ?? new XmlNode[0]
					: n.ChildNodes.OfType<XmlElement>().Where(c => c.LocalName == LocalName(step)));
			return nodes.ToList();
		}

		/// <summary>The first element the path reaches, or null.</summary>
		public static XmlNode Child(this XmlNode me, string path)
		{
			return me.Children(path).FirstOrDefault();
		}

		/// <summary>The value of the first attribute the path reaches, or an empty string.</summary>
		public static string Attr(this XmlNode me, string path)
		{
			var at = path.LastIndexOf('/');
			IEnumerable<XmlNode> owners = at < 0 ? new[] { me } : me.Children(path.Substring(0, at));
			var name = path.Substring(at + 1).TrimStart('@');
			return owners
				.Select(o => o?.Attributes?.Cast<XmlAttribute>().FirstOrDefault(a => a.Name == name || a.LocalName == LocalName(name))?.Value)
				.FirstOrDefault(v => v != null) ?? "";
		}

		/// <summary>The first non-empty value among the paths, or an empty string.</summary>
		public static string FirstAttr(this XmlNode me, params string[] paths)
		{
			return paths.Select(p => me.Attr(p)).FirstOrDefault(v => v != "") ?? "";
		}

		private static string LocalName(string name)
		{
			return name.Substring(name.IndexOf(':') + 1);
		}
	}
}
