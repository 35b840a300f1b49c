/*
 * Reads the header and the sections of an incoming document (FlatXml): a body section by its
 * template id or LOINC code, the document's effective time, responsible party, author and source
 * organisation, and the titles of its sections. Times are C-CDA US Realm date-times
 * (YYYYMMDDhhmmss+zzzz), shown as MM/dd/yyyy; a value that is none is shown as it came. Rendering
 * a document is CDACommon's (Render.RendererFactory).
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using sydeLor.Model;
using sydeLor.Model.Document;
using sydeLor.ViewModel;

namespace sydeLor.Service
{
    public static class XmlSvc
    {
        private const string BodySections = "/ClinicalDocument/component/structuredBody/component/section";

        public static XmlNode GetSectionByTemplateId(FlatXml doc, string templateId)
        {
            return doc?.SelectSingleNode(BodySections + "[templateId/@root='" + templateId + "']");
        }

        public static XmlNode GetSectionByCode(FlatXml doc, string code)
        {
            return doc?.SelectSingleNode(BodySections + "[code/@code='" + code + "']");
        }

        public static string GetRawDocumentEffectiveTime(FlatXml doc)
        {
            return Text(doc, "/ClinicalDocument/effectiveTime/@value");
        }

        public static string GetEffectiveTime(FlatXml doc)
        {
            return FormatEffectiveTime(GetRawDocumentEffectiveTime(doc));
        }

        /// <summary>"20200115103000-0500" gives "01/15/2020"; "" and text that is no date come back as they are.</summary>
        public static string FormatEffectiveTime(string effectiveTime)
        {
            return USRealmDateTime.TryParse(effectiveTime, out var time) ? time.ToShortString(false) : effectiveTime ?? "";
        }

        /// <summary>The name of the encounter's responsible party, or "".</summary>
        public static string GetResponsibleParty(FlatXml doc)
        {
            return Name(doc, "/ClinicalDocument/componentOf/encompassingEncounter/responsibleParty/assignedEntity/assignedPerson/name");
        }

        /// <summary>The author: a person's name, else the organisation's, else the authoring software's; or "".</summary>
        public static string GetAssignedAuthorResponsibleParty(FlatXml doc)
        {
            var name = Name(doc, "/ClinicalDocument/author/assignedAuthor/assignedPerson/name");
            if (name == "")
                name = Text(doc, "/ClinicalDocument/author/assignedAuthor/representedOrganization/name");
            if (name == "")
                name = Text(doc, "/ClinicalDocument/author/assignedAuthor/assignedAuthoringDevice/softwareName");
            return name;
        }

        /// <summary>The organisation that provided the encounter, else the author's organisation; or "".</summary>
        public static string GetDocumentSource(FlatXml doc)
        {
            var source = Text(doc, "/ClinicalDocument/componentOf/encompassingEncounter/location/healthCareFacility/serviceProviderOrganization/name");
            return source != "" ? source : Text(doc, "/ClinicalDocument/author/assignedAuthor/representedOrganization/name");
        }

        /// <summary>The titles of the body's sections, in document order, as the renderer compares them (untrimmed).</summary>
        public static List<CdaTocVm> GetTableOfContents(FlatXml doc)
        {
            return doc.SelectNodes(BodySections + "/title").Cast<XmlNode>()
                .Select(t => new CdaTocVm { Title = t.InnerText }).ToList();
        }

        /// <summary>A CCD (HL7 v3, as a C-CDA): its source and responsible party as for a C-CDA.</summary>
        public static void GetGridElementsForCcd(string cdaDoc, ref string source, out string responsibleParty, ref string providerType)
        {
            var doc = new FlatXml(cdaDoc);
            source = GetDocumentSource(doc);
            responsibleParty = GetResponsibleParty(doc);
        }

        /// <summary>A CCR (ASTM): the organisation and the person among the actors of its From element.</summary>
        public static void GetGridElementsForCcr(string cdaDoc, ref string source, out string responsibleParty, ref string providerType)
        {
            var doc = new FlatXml(cdaDoc);
            var from = doc.SelectNodes("/ContinuityOfCareRecord/From/ActorLink/ActorID").Cast<XmlNode>().Select(a => a.InnerText).ToList();
            var actors = doc.SelectNodes("/ContinuityOfCareRecord/Actors/Actor").Cast<XmlNode>().Where(a => from.Contains(Text(a, "ActorObjectID"))).ToList();
            source = actors.Select(a => Text(a, "Organization/Name")).FirstOrDefault(n => n != "") ?? "";
            responsibleParty = actors.Select(a => (Text(a, "Person/Name/CurrentName/Given") + " " + Text(a, "Person/Name/CurrentName/Family")).Trim())
                .FirstOrDefault(n => n != "") ?? "";
        }

        private static string Name(XmlNode doc, string path)
        {
            var name = doc?.SelectSingleNode(path);
            return name == null ? "" : new PersonName(name).FormattedName?.Trim() ?? "";
        }

        private static string Text(XmlNode node, string path)
        {
            var found = node?.SelectSingleNode(path);
            return (found is XmlAttribute ? found.Value : found?.InnerText)?.Trim() ?? "";
        }
    }
}
