/*
 * Builds small clinical documents as XML strings for the render and validation tests. Ccda hands
 * Header one template id, a title and en-US, and Header wraps a fixed patient and header around
 * one component per (title, text) section. Tests then strip or replace parts of the returned
 * string to make documents that the rule sets reject.
 */
using System.Linq;

namespace Tests.CDACommon
{
    /// <summary>Small clinical documents the tests render and validate.</summary>
    public static class Documents
    {
        /// <summary>A C-CDA R2.1 document with every header element the rule sets ask for, and the sections given as (title, text).</summary>
        public static string Ccda(params (string Title, string Text)[] sections)
        {
            return Header("<templateId root=\"2.16.840.1.113883.10.20.22.1.1\" extension=\"2015-08-01\"/>", "<title>Summary of Care</title>", "en-US", sections);
        }

        /// <summary>
        /// templateIds and title are pasted in as raw markup, so passing "" leaves that element
        /// out. Section titles and texts are not escaped either, so a text may carry list or table
        /// markup.
        /// </summary>
        public static string Header(string templateIds, string title, string language, params (string Title, string Text)[] sections)
        {
            // Every section gets the same code with a translation. The patient is always Jane Doe,
            // sex F, born 19700102, which the render tests expect to see as 1970-01-02.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                   "<ClinicalDocument xmlns=\"urn:hl7-org:v3\">" +
                   "<realmCode code=\"US\"/><typeId root=\"2.16.840.1.113883.1.3\" extension=\"POCD_HD000040\"/>" + templateIds +
                   "<id root=\"1.2.3.4\"/><code code=\"34133-9\"/>" + title + "<effectiveTime value=\"20240105\"/>" +
                   "<confidentialityCode code=\"N\"/><languageCode code=\"" + language + "\"/>" +
                   "<recordTarget><patientRole><patient><name><given>Jane</given><family>Doe</family></name>" +
                   "<administrativeGenderCode code=\"F\"/><birthTime value=\"19700102\"/></patient></patientRole></recordTarget>" +
                   "<author/><custodian/>" +
                   "<component><structuredBody>" +
                   string.Concat(sections.Select(s => "<component><section><code code=\"1\"><translation code=\"2\"/></code><title>" + s.Title + "</title><text>" + s.Text + "</text></section></component>")) +
                   "</structuredBody></component></ClinicalDocument>";
        }
    }
}
