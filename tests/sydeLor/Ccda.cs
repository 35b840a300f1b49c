/*
 * Holds the C-CDA fixture that DocumentTests and MedicationAndPickListTests write out as a patient
 * document file. Its header gives the listing its expected values: the effective time read as
 * encounter date 01/05/2024, the responsible party's prefix, given and family names joined as 'Dr.
 * Paul Smith', and the service provider organization as the source. The body has three sections
 * with one entry each, so every factory result can be taken with Single().
 */
namespace Tests.sydeLor
{
    /// <summary>A small C-CDA R2.1 summary with one allergy, one problem and one medication, as an outside clinic sends it.</summary>
    public static class Ccda
    {
        /// <summary>
        /// The allergy's agent name is not on its code. It sits in the section narrative, reached
        /// through the originalText reference '#agent1' to the content element with that ID. The
        /// allergy's low time 20200301 becomes 03/01/2020, and the nested observations' display
        /// names give reaction, severity and status. The RxNorm code 7980 becomes DrugCode. The
        /// problem's high time gives its last date, 12/01/2023. The medication's directions appear
        /// only in the narrative table's second column. Its low time gives the start date, and
        /// routeCode and doseQuantity give route and dose.
        /// </summary>
        public const string Document =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<ClinicalDocument xmlns=\"urn:hl7-org:v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
            "<templateId root=\"2.16.840.1.113883.10.20.22.1.1\" extension=\"2015-08-01\"/>" +
            "<title>Summary of Care</title><effectiveTime value=\"20240105101500-0500\"/>" +
            "<author><assignedAuthor><assignedPerson><name><given>Ann</given><family>Author</family></name></assignedPerson>" +
            "<representedOrganization><name>North Clinic</name></representedOrganization></assignedAuthor></author>" +
            "<componentOf><encompassingEncounter><responsibleParty><assignedEntity><assignedPerson><name><prefix>Dr.</prefix>" +
            "<given>Paul</given><family>Smith</family></name></assignedPerson></assignedEntity></responsibleParty>" +
            "<location><healthCareFacility><serviceProviderOrganization><name>North Clinic Hospital</name></serviceProviderOrganization>" +
            "</healthCareFacility></location></encompassingEncounter></componentOf>" +
            "<component><structuredBody>" +
            // allergies
            "<component><section><templateId root=\"2.16.840.1.113883.10.20.22.2.6.1\"/><code code=\"48765-2\"/><title>Allergies</title>" +
            "<text><content ID=\"agent1\">Penicillin G</content></text>" +
            "<entry><act><templateId root=\"2.16.840.1.113883.10.20.22.4.30\"/><statusCode code=\"active\"/><effectiveTime><low value=\"20200301\"/></effectiveTime>" +
            "<entryRelationship><observation><templateId root=\"2.16.840.1.113883.10.20.22.4.7\"/>" +
            "<value xsi:type=\"CD\" code=\"416098002\" codeSystem=\"2.16.840.1.113883.6.96\" displayName=\"Drug allergy\"/>" +
            "<participant><participantRole><playingEntity><code code=\"7980\" codeSystem=\"2.16.840.1.113883.6.88\" codeSystemName=\"RxNorm\">" +
            "<originalText><reference value=\"#agent1\"/></originalText></code></playingEntity></participantRole></participant>" +
            "<entryRelationship><observation><templateId root=\"2.16.840.1.113883.10.20.22.4.9\"/><value xsi:type=\"CD\" code=\"247472004\" displayName=\"Hives\"/></observation></entryRelationship>" +
            "<entryRelationship><observation><templateId root=\"2.16.840.1.113883.10.20.22.4.8\"/><value xsi:type=\"CD\" code=\"6736007\" displayName=\"Moderate\"/></observation></entryRelationship>" +
            "<entryRelationship><observation><templateId root=\"2.16.840.1.113883.10.20.22.4.28\"/><value xsi:type=\"CD\" code=\"55561003\" displayName=\"Active\"/></observation></entryRelationship>" +
            "</observation></entryRelationship></act></entry></section></component>" +
            // problems
            "<component><section><templateId root=\"2.16.840.1.113883.10.20.22.2.5.1\"/><code code=\"11450-4\"/><title>Problems</title><text>Asthma</text>" +
            "<entry><act><templateId root=\"2.16.840.1.113883.10.20.22.4.3\"/><statusCode code=\"active\"/><effectiveTime><low value=\"20190415\"/></effectiveTime>" +
            "<entryRelationship><observation><templateId root=\"2.16.840.1.113883.10.20.22.4.4\"/><statusCode code=\"completed\"/>" +
            "<effectiveTime><low value=\"20190415\"/><high value=\"20231201\"/></effectiveTime>" +
            "<value xsi:type=\"CD\" code=\"195967001\" codeSystem=\"2.16.840.1.113883.6.96\" codeSystemName=\"SNOMED CT\" displayName=\"Asthma\"/>" +
            "</observation></entryRelationship></act></entry></section></component>" +
            // medications
            "<component><section><templateId root=\"2.16.840.1.113883.10.20.22.2.1.1\"/><code code=\"10160-0\"/><title>Medications</title>" +
            "<text><table><thead><tr><th>Medication</th><th>Directions</th></tr></thead><tbody>" +
            "<tr><td>Amlodipine 5 MG Oral Tablet</td><td>Take 1 tablet daily</td></tr></tbody></table></text>" +
            "<entry><substanceAdministration><templateId root=\"2.16.840.1.113883.10.20.22.4.16\"/><statusCode code=\"active\"/>" +
            "<effectiveTime xsi:type=\"IVL_TS\"><low value=\"20230110\"/><high value=\"20240110\"/></effectiveTime>" +
            "<routeCode code=\"C38288\" displayName=\"Oral\"/><doseQuantity value=\"1\" unit=\"{tbl}\"/>" +
            "<consumable><manufacturedProduct><manufacturedMaterial><code code=\"197361\" codeSystem=\"2.16.840.1.113883.6.88\" codeSystemName=\"RxNorm\" " +
            "displayName=\"Amlodipine 5 MG Oral Tablet\"/></manufacturedMaterial></manufacturedProduct></consumable>" +
            "</substanceAdministration></entry></section></component>" +
            "</structuredBody></component></ClinicalDocument>";
    }
}
