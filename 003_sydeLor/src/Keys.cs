/*
 * Gathers the fixed strings that the reconciliation screens, document readers and server calls
 * compare against, plus two static properties that hold document text shared across the
 * application. Almost every member is a public const, and the compiler copies const values into
 * each calling assembly, so a changed value reaches other assemblies only after they are rebuilt.
 * Several groups repeat the same text under different names. Where text is compared ordinally,
 * changing a value in one group breaks its match with the twin in another. The static readonly
 * arrays and the two properties are the only members evaluated at run time.
 */
namespace sydeLor
{
    /// <summary>
    /// Has no members of its own. Every value sits in a nested static class and is reached through
    /// the full path, e.g. Keys.Delimiters.CARROT_DELIMITER or
    /// Keys.CcdaTemplates.CodeSystems.CODE_SYSTEM_RXNORM.
    /// </summary>
    public class Keys
    {
        /// <summary>
        /// Process-wide holder for two versions of a document's text. Both properties are static,
        /// so every reader sees whatever value was assigned last. Both are null until first set, so
        /// code that reads them before any assignment has to handle null.
        /// </summary>
        public static class XmlDocumentManagement
        {
            /// <summary>
            /// The two setters are independent, so assigning this one never alters
            /// OriginalXmlFileContents, and the first text stays available after the customized one
            /// is replaced.
            /// </summary>
            public static string CustomizedXmlFileContents { get; set; }
            public static string OriginalXmlFileContents { get; set; }
        }

        /// <summary>
        /// Labels for the detail fields of an adverse reaction. Each label includes its trailing
        /// colon, so any exact comparison against one must include the colon too, e.g. "Event:"
        /// matches EVENT but "Event" does not.
        /// </summary>
        public static class AdverseReactionVars
        {
            public const string CAUSATIVE_AGENT = "Causative agent:";
            public const string COMMENTS = "Comments:";
            public const string DRUG_CLASSES = "Drug Classes:";
            public const string EVENT = "Event:";
            public const string INACTIVATED_BY = "Inactivated By:";
            public const string INACTIVATION_DATE = "Inactivation Date:";
            public const string INACTIVATION_REASON = "Inactivation Reason:";
            public const string LAST_MODIFIED = "Last Modified:";
            public const string INGREDIENTS = "Ingredients:";
            public const string OBSERVED_HISTORICAL = "Observed/Historical:";
            public const string ORIGINATED = "Originated:";
            public const string ORIGINATED_DATE = "Origination Date:";
            public const string REACTIVATED_BY = "Reactivated By:";
            public const string REACTIVATION_DATE = "Reactivation Date:";
            public const string RECONCILED = "Reconciled:";
            public const string SIGNS_SYMPTOMS = "Signs/symptoms:";
            public const string SOURCE = "Source:";
            public const string VERIFIED = "Verified:";
            public const string VERIFIED_BY = "Verified by:";
            /// <summary>
            /// Holds all 19 labels in a fixed sequence that differs from the declaration order
            /// above: CAUSATIVE_AGENT, EVENT and SIGNS_SYMPTOMS come first and RECONCILED comes
            /// last, and code walking the array sees that sequence. The readonly modifier stops the
            /// field from being reassigned but not its elements from being overwritten. Inside this
            /// nested class, the simple name Keys refers to this array rather than the outer class.
            /// </summary>
            public static readonly string[] Keys =
            {
                CAUSATIVE_AGENT,
                EVENT,
                SIGNS_SYMPTOMS,
                DRUG_CLASSES,
                INGREDIENTS,
                ORIGINATED,
                ORIGINATED_DATE,
                VERIFIED,
                VERIFIED_BY,
                OBSERVED_HISTORICAL,
                SOURCE,
                INACTIVATION_DATE,
                INACTIVATION_REASON,
                INACTIVATED_BY,
                REACTIVATION_DATE,
                REACTIVATED_BY,
                COMMENTS,
                LAST_MODIFIED,
                RECONCILED,
            };
        }

        /// <summary>
        /// Status texts for medication rows, each starting with a CCDA: or RPMS: prefix. Most of
        /// them reappear in ReconciledAction with identical text, e.g. RPMS_RENEW is "RPMS: Renew"
        /// in both groups, and RPMS_REVIEW_NO_ACTION matches
        /// ReconciledAction.RPMS_REVIEWED_NO_ACTION.
        /// </summary>
        public static class CirMedStatus
        {
            /// <summary>
            /// Contains seven of the eleven statuses: the add, change, discontinue and renew
            /// actions. It leaves out both CCDA "Do Not Add" texts, CCDA_VIEW_DETAILS and
            /// RPMS_REVIEW_NO_ACTION, so a membership test against it is false for those four. It
            /// can name constants declared below it because const values are fixed at compile time.
            /// If those constants became static readonly, this array would be built while they were
            /// still null, because static field initializers run in text order.
            /// </summary>
            public static readonly string[] OrderActions =
            {
                CCDA_ADD_NV,
                CCDA_ADD_OP,
                RPMS_ADD_NV,
                RPMS_ADD_OP,
                RPMS_CHANGE,
                RPMS_DISCONTINUE,
                RPMS_RENEW
            };
            public const string CCDA_ADD_NV = "CCDA: Add Outside";
            public const string CCDA_ADD_OP = "CCDA: Add Outpatient";
            public const string CCDA_DONT_ADD_DISCONTINUE = "CCDA: Do Not Add, Discontinued";
            public const string CCDA_DONT_ADD_DUPLICATE = "CCDA: Do Not Add, Redundant";
            public const string CCDA_VIEW_DETAILS = "CCDA: View Details";
            public const string RPMS_ADD_NV = "RPMS: Add Outside";
            public const string RPMS_ADD_OP = "RPMS: Add Outpatient";
            public const string RPMS_CHANGE = "RPMS: Change";
            public const string RPMS_DISCONTINUE = "RPMS: Discontinue";
            public const string RPMS_RENEW = "RPMS: Renew";
            public const string RPMS_REVIEW_NO_ACTION = "RPMS: Reviewed, No Action";
        }

        public static class AddAllergy
        {
            /// <summary>
            /// Ends with a colon and a space, so text appended directly reads on: COMMENT + "X"
            /// gives "Allergy reconciled from CCDA from: X".
            /// </summary>
            public const string COMMENT = "Allergy reconciled from CCDA from: ";
        }

        /// <summary>
        /// Headings written without trailing colons, unlike the field labels in
        /// AdverseReactionVars. SIG holds the same text as RpmsMedicationVars.SIG.
        /// </summary>
        public static class AdverseReactionVmTitles
        {
            public const string DRUG = "Drug";
            public const string MEDICATION_INFORMATION = "Medication Information";
            public const string NARRATIVE = "Narrative";
            public const string PRODUCT_FORM = "Product Form";
            public const string REACTION = "Reaction";
            public const string ROUTE_OF_ADMINISTRATION = "Route of Administration";
            public const string SEVERITY = "Severity";
            public const string SIG = "Sig";
            public const string SUBSTANCE = "Substance";
            public const string TYPE_OF_ALLERGY = "Type of Allergy";
        }

        public static class AllergyReconciliation
        {
            /// <summary>
            /// Caret-delimited, with an empty field at each end. Splitting it on
            /// Delimiters.CARROT_DELIMITER gives four parts: "", "ADVERSE REACTION", "REVIEWED" and
            /// "". UPDATED has the same shape and differs only in the third part.
            /// </summary>
            public const string REVIEWED = "^ADVERSE REACTION^REVIEWED^";
            /// <summary>
            /// Upper-case fragments. They occur inside the mixed-case texts "CCDA: Do Not Add,
            /// Redundant" and "RPMS: Reviewed, No Action" only under a case-insensitive search. An
            /// ordinal Contains call returns false for both.
            /// </summary>
            public const string STATUS_FILTER_DO_NOT_ADD = "DO NOT ADD";
            public const string STATUS_FILTER_REVIEWED_NO_ACTION = "REVIEWED, NO ACTION";
            /// <summary>
            /// Starts with a space, which stays in any text this is appended to: "X" + TITLE gives
            /// "X Adverse Reaction Reconciliation".
            /// </summary>
            public const string TITLE = " Adverse Reaction Reconciliation";
            public const string UPDATED = "^ADVERSE REACTION^UPDATED^";
        }

        /// <summary>
        /// Menu captions compared as whole text. In each Clinical Summary and Transition of Care
        /// pair, only the closing words differ ("Current selected visit" versus "Current date of
        /// service visits"). A prefix test on "GENERATE Clinical Summary" therefore matches two
        /// entries.
        /// </summary>
        public static class CcdaButtonContextMenuItems
        {
            public const string DO_NOT_GENERATE_SUMMARY_HAS_ACTIVE_PHR = "DO NOT GENERATE Summary, Patient has active PHR";
            public const string DO_NOT_GENERATE_SUMMARY_PATIENT_DECLINES = "DO NOT GENERATE Summary, Patient Declines";
            public const string GENERATE_CCD_AFOR_MULTIPLE_VISITS = "GENERATE CCDA for a Visit/Visits";
            public const string GENERATE_CLINICAL_SUMMARY_FOR_ALL_VISITS_ON_ONE_DATE = "GENERATE Clinical Summary for Current date of service visits";
            public const string GENERATE_CLINICAL_SUMMARY_FOR_ONE_VISIT = "GENERATE Clinical Summary for Current selected visit";
            public const string GENERATE_TRANSITION_OF_CARE_FOR_ALL_VISITS_ON_ONE_DATE = "GENERATE Transition of Care for Current date of service visits";
            public const string GENERATE_TRANSITION_OF_CARE_FOR_ONE_VISIT = "GENERATE Transition of Care for Current selected visit";
        }

        /// <summary>
        /// Each value appended to "CCDA - " yields the matching WindowTitles entry, e.g. "CCDA - "
        /// + CLINICAL_SUMMARY equals WindowTitles.CCDA_TITLE_CLINICAL_SUMMARY. Changing one without
        /// the other breaks that equality.
        /// </summary>
        public static class CcdaDocumentType
        {
            public const string CLINICAL_SUMMARY = "Clinical Summary";
            public const string TRANSITION_OF_CARE = "Transition of Care";
        }

        public static class CcdaGridButton
        {
            public const string VIEW = "View";
        }

        /// <summary>
        /// Section titles. All are upper case except MEDICATION_SECTION and PROBLEM_SECTION, which
        /// are mixed case. An ordinal comparison treats "MEDICATIONS" and "Medication Section" as
        /// unrelated text.
        /// </summary>
        public static class CcdaSectionText
        {
            public const string ADVANCE_DIRECTIVES = "ADVANCE DIRECTIVES";
            public const string ALLERGIES_ADVERSE_REACTIONS_ALERTS = "ALLERGIES, ADVERSE REACTIONS, ALERTS";
            public const string ASSESSMENT = "ASSESSMENT";
            public const string ENCOUNTERS = "ENCOUNTERS";
            public const string FAMILY_HISTORY = "FAMILY HISTORY";
            public const string FUNCTIONAL_STATUS = "FUNCTIONAL STATUS";
            public const string IMMUNIZATIONS = "IMMUNIZATIONS";
            public const string INSURANCE_PROVIDERS = "INSURANCE PROVIDERS";
            public const string INTERVENTIONS_PROVIDED = "INTERVENTIONS PROVIDED";
            public const string MEDICAL_EQUIPMENT = "MEDICAL EQUIPMENT";
            public const string MEDICATIONS = "MEDICATIONS";
            public const string MEDICATION_SECTION = "Medication Section";
            public const string PLAN_OF_CARE = "PLAN OF CARE";
            public const string PROBLEM_SECTION = "Problem Section";
            public const string PROBLEMS = "PROBLEMS";
            public const string PROCEDURES = "PROCEDURES";
            public const string RESULTS = "RESULTS";
            public const string SOCIAL_HISTORY = "SOCIAL HISTORY";
            public const string VITAL_SIGNS = "VITAL SIGNS";
        }

        /// <summary>
        /// Identifiers that appear as the root of a templateId, the codeSystem of a code, or the
        /// code of a section in a CDA document. They are dotted strings compared as text: an
        /// equality test on "2.16.840.1.113883.10.20.22.4.9" never matches
        /// "2.16.840.1.113883.10.20.22.4.90", but a StartsWith test does.
        /// </summary>
        public static class CcdaTemplates
        {
            public static class AllergyOIDs
            {
                /// <summary>
                /// OBSERVATION and REACTION_OBSERVATION hold the same value, so any node matched
                /// through one is also matched through the other.
                /// </summary>
                public const string OBSERVATION = "2.16.840.1.113883.10.20.22.4.9";
                public const string ALLERGY_ACT = "2.16.840.1.113883.10.20.22.4.30";
                public const string ALLERGY_OBSERVATION = "2.16.840.1.113883.10.20.22.4.7";
                public const string SEVERITY_OBSERVATION = "2.16.840.1.113883.10.20.22.4.8";
                public const string REACTION_OBSERVATION = "2.16.840.1.113883.10.20.22.4.9";
                public const string ALLERGY_STATUS = "2.16.840.1.113883.10.20.22.4.28";
            }

            public static class CodeSystems
            {
                /// <summary>
                /// Values that a code element's codeSystem attribute carries. The strings in
                /// Codes.SNOMED are code values meant to appear together with the first of these
                /// identifiers.
                /// </summary>
                public const string CODE_SYSTEM_SNOMED = "2.16.840.1.113883.6.96";
                public const string CODE_SYSTEM_RXNORM = "2.16.840.1.113883.6.88";
            }

            public static class DocumentIDs
            {
                /// <summary>
                /// The two extension strings are not OIDs. In a templateId they sit in the
                /// extension attribute next to US_REALM_HEADER_OID as root, and a check on root
                /// alone cannot tell the V2 and V3 headers apart.
                /// </summary>
                public const string CCD_1R0_OID = "2.16.840.1.113883.10.20.1";
                public const string US_REALM_HEADER_OID = "2.16.840.1.113883.10.20.22.1.1";
                public const string US_REALM_V2_EXTENSION = "2014-06-09";
                public const string US_REALM_V3_EXTENSION = "2015-08-01";
                public const string CDA_HEADER_OID = "2.16.840.1.113883.1.3";
            }

            public static class MedicationOIDs
            {
                public const string MEDICATION_ACT = "2.16.840.1.113883.10.20.22.4.16";
                public const string DISPENSE = "2.16.840.1.113883.10.20.22.4.18";
                public const string STATUS_OBS = "2.16.840.1.113883.10.20.1.47";
                public const string SIG_NODE = "2.16.840.1.113883.10.20.22.4.147";
            }

            public static class ProblemOIDs
            {
                public const string PROBLEM_ACT = "2.16.840.1.113883.10.20.22.4.3";
                public const string PROBLEM_OBS = "2.16.840.1.113883.10.20.22.4.4";
            }

            public static class SectionAddenda
            {
                public const string SECTION_TIME_RANGE = "2.16.840.1.113883.10.20.22.4.201";
            }

            /// <summary>
            /// Same three values as CcdaXmlSectionCodes under different names. Both groups have to
            /// change together for lookups made through either one to agree.
            /// </summary>
            public static class SectionCodes
            {
                public const string ALLERGIES = "48765-2";
                public const string MEDICATIONS = "10160-0";
                public const string PROBLEMS = "11450-4";
            }

            /// <summary>
            /// templateId roots for the allergy, medication and problem sections. Unlike
            /// SectionCodes, these match the templateId element rather than the section's code
            /// element.
            /// </summary>
            public static class SectionOIDs
            {
                public const string ALLERGIES = "2.16.840.1.113883.10.20.22.2.6.1";
                public const string MEDICATIONS = "2.16.840.1.113883.10.20.22.2.1.1";
                public const string PROBLEMS = "2.16.840.1.113883.10.20.22.2.5.1";
            }
        }

        /// <summary>
        /// Qualified names carrying the ccr: prefix, except AUTHOR_ID and CLINIC_ID, which have
        /// none. A lookup by qualified name finds only elements written with that exact prefix, so
        /// a document that binds the same namespace to another prefix or to the default namespace
        /// would not match.
        /// </summary>
        public static class CcrXmlElements
        {
            public const string ACTOR = "ccr:Actor";
            public const string ACTOR_OBJECT_ID = "ccr:ActorObjectID";
            public const string ACTORS = "ccr:Actors";
            public const string AUTHOR_ID = "AuthorID";
            public const string BIRTH_NAME = "ccr:BirthName";
            public const string CLINIC_ID = "ClinicID";
            public const string CONTINUITY_OF_CARE_RECORD = "ccr:ContinuityOfCareRecord";
            public const string DATE_TIME = "ccr:DateTime";
            public const string EXACT_DATE_TIME = "ccr:ExactDateTime";
            public const string FAMILY = "ccr:Family";
            public const string GIVEN = "ccr:Given";
            public const string NAME = "ccr:Name";
            public const string ORGANIZATION = "ccr:Organization";
            public const string PERSON = "ccr:Person";
            public const string SUFFIX = "ccr:Suffix";
        }

        /// <summary>
        /// Unprefixed local names. Most of them repeat values in CcdaXmlNodes, and all are
        /// case-sensitive, as XML names are.
        /// </summary>
        public static class CcdXmlElements
        {
            public const string ASSIGNED_AUTHOR = "assignedAuthor";
            public const string ASSIGNED_PERSON = "assignedPerson";
            public const string AUTHOR = "author";
            public const string CLINICAL_DOCUMENT = "ClinicalDocument";
            public const string DOCUMENTATION_OF = "documentationOf";
            public const string EFFECTIVE_TIME = "effectiveTime";
            public const string FAMILY = "family";
            public const string GIVEN = "given";
            public const string LOW = "low";
            public const string NAME = "name";
            public const string REPRESENTED_ORGANIZATION = "representedOrganization";
            public const string SERVICE_EVENT = "serviceEvent";
            public const string SUFFIX = "suffix";
        }

        /// <summary>
        /// Mostly element names, plus attribute names such as root, codeSystem, codeSystemName,
        /// displayName, typeCode and value. All are case-sensitive, so "templateid" would not match
        /// TEMPLATE_ID.
        /// </summary>
        public static class CcdaXmlNodes
        {
            public const string ACT = "act";
            public const string ADMINISTRATION_UNIT_CODE = "administrationUnitCode";
            public const string ASSIGNED_AUTHOR = "assignedAuthor";
            public const string ASSIGNED_AUTHORING_DEVICE = "assignedAuthoringDevice";
            public const string ASSIGNED_ENTITY = "assignedEntity";
            public const string ASSIGNED_PERSON = "assignedPerson";
            public const string AUTHOR = "author";
            /// <summary>
            /// A qualified name with the CDA prefix. It matches only a root element written as
            /// CDA:ClinicalDocument, whereas CLINICAL_DOCUMENT matches only the unprefixed form.
            /// </summary>
            public const string CDA_CLINICAL_DOCUMENT = "CDA:ClinicalDocument";
            public const string CLINICAL_DOCUMENT = "ClinicalDocument";
            public const string CODE = "code";
            public const string CODE_SYSTEM = "codeSystem";
            public const string CODE_SYSTEM_NAME = "codeSystemName";
            /// <summary>
            /// System.Xml reports this as the Name of every comment node. It therefore identifies
            /// comments rather than any element, and no element can carry it because XML names
            /// cannot contain "#".
            /// </summary>
            public const string COMMENT = "#comment";
            public const string COMPONENT = "component";
            public const string COMPONENT_OF = "componentOf";
            public const string CONSUMABLE = "consumable";
            public const string CONTENT = "content";
            public const string DISPLAY_NAME = "displayName";
            public const string DOCUMENTATION_OF = "documentationOf";
            public const string EFFECTIVE_TIME = "effectiveTime";
            public const string ENCOMPASSING_ENCOUNTER = "encompassingEncounter";
            public const string ENCOUNTER_PARTICIPANT = "encounterParticipant";
            public const string ENTRY = "entry";
            public const string ENTRY_RELATIONSHIP = "entryRelationship";
            public const string FAMILY = "family";
            public const string GIVEN = "given";
            public const string HEALTH_CARE_FACILITY = "healthCareFacility";
            public const string HIGH = "high";
            public const string ID = "id";
            public const string ITEM = "item";
            public const string LIST = "list";
            public const string LOCATION = "location";
            public const string LOW = "low";
            public const string MANUFACTURED_MATERIAL = "manufacturedMaterial";
            public const string MANUFACTURED_PRODUCT = "manufacturedProduct";
            public const string NAME = "name";
            public const string OBSERVATION = "observation";
            public const string ORIGINAL_TEXT = "originalText";
            public const string PARTICIPANT = "participant";
            public const string PARTICIPANT_ROLE = "participantRole";
            public const string PATIENT = "patient";
            public const string PATIENT_ROLE = "patientRole";
            public const string PERFORMER = "performer";
            public const string PLAYING_ENTITY = "playingEntity";
            public const string PREFIX = "prefix";
            public const string RECORD_TARGET = "recordTarget";
            public const string REFERENCE = "reference";
            public const string REPRESENTED_ORGANIZATION = "representedOrganization";
            public const string RESPONSIBLE_PARTY = "responsibleParty";
            public const string ROOT = "root";
            public const string ROUTE_CODE = "routeCode";
            public const string SECTION = "section";
            public const string SERVICE_EVENT = "serviceEvent";
            public const string SERVICE_PROVIDER_ORGANIZATION = "serviceProviderOrganization";
            /// <summary>
            /// The only upper-case entry in this group. Matching is case-sensitive, so "sev" would
            /// not compare equal.
            /// </summary>
            public const string SEV_CODE = "SEV";
            public const string SOFTWARE_NAME = "softwareName";
            public const string STATUS_CODE = "statusCode";
            public const string STRUCTURED_BODY = "structuredBody";
            public const string SUBSTANCE_ADMINISTRATION = "substanceAdministration";
            public const string SUFFIX = "suffix";
            public const string TABLE = "table";
            public const string TBODY = "tbody";
            public const string TD = "td";
            public const string TEMPLATE_ID = "templateId";
            public const string TEXT = "text";
            public const string THEAD = "thead";
            public const string TITLE = "title";
            public const string TR = "tr";
            public const string TRANSLATION = "translation";
            public const string TYPE = "type";
            public const string TYPE_CODE = "typeCode";
            public const string VALUE = "value";
        }

        public static class CcdaXmlSectionCodes
        {
            public const string ADVERSE_REACTION_CODE = "48765-2";
            public const string MEDICATIONS_CODE = "10160-0";
            public const string PROBLEM_CODE = "11450-4";
        }

        /// <summary>
        /// Literal tag text for building or searching document markup as a string rather than
        /// through an XML parser. Each tag is written without attributes or whitespace, so it
        /// matches only markup written exactly that way: "&lt;component&gt;" does not find
        /// "&lt;component typeCode=\"x\"&gt;".
        /// </summary>
        public static class CcdaXmlTags
        {
            public const string COMPONENT_END = "</component>";
            public const string COMPONENT_START = "<component>";
            /// <summary>
            /// Closes structuredBody, then component, then ClinicalDocument, in that order. Text it
            /// is appended to must already have closed every section inside the body, or the result
            /// is not well-formed.
            /// </summary>
            public const string FOOTER = "</structuredBody></component></ClinicalDocument>";
            public const string HEAD_END = "</thead>";
            public const string SECTION_END = "</section>";
            public const string SECTION_START = "<section>";
            public const string STRUCTURED_BODY_END = "</structuredBody>";
            /// <summary>
            /// Has no closing bracket, so as search text it also finds a start tag that carries
            /// attributes, such as &lt;structuredBody ID="x"&gt;. STRUCTURED_BODY_END, by contrast,
            /// is complete.
            /// </summary>
            public const string STRUCTURED_BODY_START = "<structuredBody";
            public const string TABLE_END = "</table>";
            public const string TD_END = "</td>";
            public const string TD_START = "<td>";
            public const string TEXT_END = "</text>";
            public const string TITLE_END = "</title>";
            public const string TR_END = "</tr>";
            public const string TR_START = "<tr>";
        }

        public static class CcdaXmlValue
        {
            public const string RX_NORM = "RxNorm";
        }

        /// <summary>
        /// Complete XML comments, asterisk runs included. An ordinal search finds one only if its
        /// spacing and asterisk counts match character for character. The words inside do not
        /// always follow the constant name: INSURANCE_PROVIDERS holds PAYERS and PROBLEMS holds
        /// PROBLEM LIST.
        /// </summary>
        public static class CcdaXmlComponentComments
        {
            public const string ADVANCE_DIRECTIVES = "<!-- *************************************** ADVANCE DIRECTIVES************************** -->";
            public const string ALLERGIES_ADVERSE_REACTIONS_ALERTS = "<!-- ********************************* Allergies, Adverse Reactions, Alerts ****************************** -->";
            public const string ASSESSMENT = "<!-- ************************************ ASSESSMENT ************************************ -->";
            public const string ENCOUNTERS = "<!-- ******************************* ENCOUNTERS ***************************** -->";
            public const string FAMILY_HISTORY = "<!-- ************************ FAMILY HISTORY ********************************** -->";
            public const string FUNCTIONAL_STATUS = "<!-- **************************** FUNCTIONAL STATUS ************************************ -->";
            public const string IMMUNIZATIONS = "<!-- ******************** IMMUNIZATIONS ********************* -->";
            public const string INSURANCE_PROVIDERS = "<!-- ******************************************************** PAYERS ******************************************************** -->";
            public const string INTERVENTIONS_PROVIDED = "<!-- ************************************ INTERVENTIONS ************************************ -->";
            public const string MEDICAL_EQUIPMENT = "<!-- *********************** MEDICAL EQUIPMENT *************************** -->";
            public const string MEDICATIONS = "<!-- ******************************* MEDICATIONS ***************************** -->";
            public const string PLAN_OF_CARE = "<!-- ***************************** PLAN OF CARE ******************************** -->";
            public const string PROBLEMS = "<!-- ************************* PROBLEM LIST ****************************** -->";
            public const string PROCEDURES = "<!-- ************************** PROCEDURES **************************************** -->";
            public const string RESULTS = "<!-- **************************** RESULTS **************************************** -->";
            public const string SOCIAL_HISTORY = "<!-- ***************************** SOCIAL HISTORY ********************************* -->";
            public const string VITAL_SIGNS = "<!-- ******************** VITAL SIGNS ****************************************** -->";
        }

        /// <summary>
        /// Fragments of generated HTML. Each section has an _ANCHOR, whose name attribute is the
        /// link target and whose href points back to #toc, and an _HREF list item pointing at that
        /// same id. A pair stays linked only while both constants carry the same id, so editing one
        /// id without the other leaves a dead link.
        /// </summary>
        public static class CcdaXslAAnchors
        {
            public const string ADVANCE_DIRECTIVES_ANCHOR = "<a name=\"ID0ETDAC\" href=\"#toc\">ADVANCE DIRECTIVES</a>";
            public const string ADVANCE_DIRECTIVES_HREF = "<li><a href=\"#ID0ETDAC\">ADVANCE DIRECTIVES</a></li>";
            /// <summary>
            /// The advance directives id with a leading "#", identical to the href value inside
            /// ADVANCE_DIRECTIVES_HREF. No other section has such a constant.
            /// </summary>
            public const string ADVANCE_DIRECTIVES_TAG = "#ID0ETDAC";
            public const string ALLERGIES_ADVERSE_REACTIONS_ALERTS_ANCHOR = "<a name=\"ID0E1GAC\" href=\"#toc\">ALLERGIES, ADVERSE REACTIONS, ALERTS</a>";
            public const string ALLERGIES_ADVERSE_REACTIONS_ALERTS_HREF = "<li><a href=\"#ID0E1GAC\">ALLERGIES, ADVERSE REACTIONS, ALERTS</a></li>";
            public const string ASSESSMENT_ANCHOR = "<a name=\"ID0EVIAE\" href=\"#toc\">ASSESSMENT</a>";
            public const string ASSESSMENT_HREF = "<li><a href=\"#ID0EVIAE\">ASSESSMENT</a></li>";
            public const string ENCOUNTERS_ANCHOR = "<a name=\"ID0EMJAE\" href=\"#toc\">ENCOUNTERS</a></h3>";
            public const string ENCOUNTERS_HREF = "<li><a href=\"#ID0EMJAE\">ENCOUNTERS</a></li>";
            public const string FAMILY_HISTORY_ANCHOR = "<a name=\"ID0E6MAE\" href=\"#toc\">FAMILY HISTORY</a>";
            public const string FAMILY_HISTORY_HREF = "<li><a href=\"#ID0E6MAE\">FAMILY HISTORY</a></li>";
            /// <summary>
            /// The link text here is mixed case, unlike the upper-case
            /// CcdaSectionText.FUNCTIONAL_STATUS, so an ordinal comparison between the two fails.
            /// </summary>
            public const string FUNCTIONAL_STATUS_ANCHOR = "<a name=\"ID0EESAE\" href=\"#toc\">Functional Status</a>";
            public const string FUNCTIONAL_STATUS_HREF = "<li><a href=\"#ID0EESAE\">Functional Status</a></li>";
            public const string IMMUNICATIONS_ANCHOR = "<a name=\"ID0EH6AE\" href=\"#toc\">IMMUNIZATIONS</a>";
            public const string IMMUNIZATIONS_HREF = "<li><a href=\"#ID0EH6AE\">IMMUNIZATIONS</a></li>";
            public const string INSURANCE_PROVIDERS_ANCHOR = "<a name=\"ID0ER2AG\" href=\"#toc\">INSURANCE PROVIDERS</a>";
            public const string INSURANCE_PROVIDERS_HREF = "<li><a href=\"#ID0ER2AG\">INSURANCE PROVIDERS</a></li>";
            public const string INTERVENTIONS_PROVIDED_ANCHOR = "<a name=\"ID0E6LAG\" href=\"#toc\">INTERVENTIONS PROVIDED</a>";
            public const string INTERVENTIONS_PROVIDED_HREF = "<li><a href=\"#ID0E6LAG\">INTERVENTIONS PROVIDED</a></li>";
            public const string MEDICAL_EQUIPMENT_ANCHORS = "<a name=\"ID0EOMAG\" href=\"#toc\">MEDICAL EQUIPMENT</a>";
            public const string MEDICAL_EQUIPMENT_HREF = "<li><a href=\"#ID0EOMAG\">MEDICAL EQUIPMENT</a></li>";
            public const string MEDICATIONS_ANCHOR = "<a name=\"ID0E1QAG\" href=\"#toc\">MEDICATIONS</a>";
            public const string MEDICATIONS_HREF = "<li><a href=\"#ID0E1QAG\">MEDICATIONS</a></li>";
            public const string PLAN_OF_CARE_ANCHOR = "<a name=\"ID0EJCBG\" href=\"#toc\">PLAN OF CARE</a>";
            public const string PLAN_OF_CARE_HREF = "<li><a href=\"#ID0EJCBG\">PLAN OF CARE</a></li>";
            public const string PROBLEMS_ANCHOR = "<a name=\"ID0ESFBG\" href=\"#toc\">PROBLEMS</a>";
            public const string PROBLEMS_HREF = "<li><a href=\"#ID0ESFBG\">PROBLEMS</a></li>";
            public const string PROCEDURES_ANCHOR = "<a name=\"ID0EEOBG\" href=\"#toc\">PROCEDURES</a>";
            public const string PROCEDURES_HREF = "<li><a href=\"#ID0EEOBG\">PROCEDURES</a></li>";
            public const string RESULTS_ANCHOR = "<a name=\"ID0EPWBG\" href=\"#toc\">RESULTS</a>";
            public const string RESULTS_HREF = "<li><a href=\"#ID0EPWBG\">RESULTS</a></li>";
            public const string SOCIAL_HISTORY_ANCHOR = "<a name=\"ID0EY3BG\" href=\"#toc\">SOCIAL HISTORY</a>";
            public const string SOCIAL_HISTORY_HREF = "<li><a href=\"#ID0EY3BG\">SOCIAL HISTORY</a></li>";
            public const string VITAL_SIGNS_ANCHOR = "<a name=\"ID0ELBAI\" href=\"#toc\">VITAL SIGNS</a>";
            public const string VITAL_SIGNS_HREF = "<li><a href=\"#ID0ELBAI\">VITAL SIGNS</a></li>";
        }

        /// <summary>
        /// ACTIVE and INACTIVE hold the same upper-case text as RecordStatus. The other entries are
        /// mixed-case captions.
        /// </summary>
        public static class CirContextMenuItems
        {
            public const string ACTIVE = "ACTIVE";
            public const string ADD_NV = "Add Outside";
            public const string ADD_OP = "Add Outpatient";
            public const string INACTIVATE = "Inactivate";
            public const string INACTIVE = "INACTIVE";
            public const string REACTIVATE = "Reactivate";
            public const string VIEW_DETAILS = "View Details";
        }

        /// <summary>
        /// Captions without the CCDA: or RPMS: prefix used in CirMedStatus. The RPMS add captions
        /// end in "Medication" while the CCDA ones do not, so CCDA_ADD_NV and RPMS_ADD_NV differ
        /// here even though both matching statuses end in "Add Outside".
        /// </summary>
        public static class CirMedsContextMenus
        {
            public const string CCDA_ADD_NV = "Add Outside";
            public const string CCDA_ADD_OP = "Add Outpatient";
            public const string CCDA_DONT_ADD_DUPLICATE = "Do Not Add, Redundant";
            public const string RPMS_ADD_NV = "Add Outside Medication";
            public const string RPMS_ADD_OP = "Add Outpatient Medication";
            public const string RPMS_CHANGE = "Change";
            public const string RPMS_DISCONTINUE = "Discontinue";
            public const string RPMS_RENEW = "Renew";
            public const string RPMS_REVIEW_NO_ACTION = "Reviewed, No Action";
            public const string VIEW_DETAILS = "View Details";
        }

        /// <summary>
        /// Codes kept as strings, so they compare directly with the text of a code attribute
        /// without any numeric conversion.
        /// </summary>
        public static class Codes
        {
            public static class SNOMED
            {
                public const string NO_PROBLEMS = "55607006";
                public const string ACTIVE_MED = "55561003";
                public const string INACTIVE_MED = "73425007";
                public const string ON_HOLD_MED = "421139008";
                public const string HISTORICAL_MED = "392521001";
            }
        }

        /// <summary>
        /// Single chars, so they can be passed straight to string.Split or IndexOf.
        /// AllergyReconciliation.REVIEWED and FetchService.TYPE_INDEX show values split on the
        /// caret.
        /// </summary>
        public static class Delimiters
        {
            public const char CARROT_DELIMITER = '^';
            public const char SEMI_COLON = ';';
        }

        /// <summary>
        /// Format names, schema file names, schemaLocation attribute text and stylesheet
        /// instructions for the three document formats. Each *_XSD_DOC_TYPE pairs a namespace with
        /// a schema file: urn:hl7-org:v3 for CCD and CDA, and urn:astm-org:CCR for CCR.
        /// </summary>
        public static class FetchService
        {
            public const string ABS = "ABS";
            public const string CCD = "CCD";
            /// <summary>
            /// CCD files are based on the C32 document type
            /// </summary>
            public const string CCD_XSD = "c32_cda.xsd";
            /// <summary>
            /// Names the schema file in upper case, while CCD_XSD is lower case, so the file name
            /// here matches CCD_XSD only under a case-insensitive comparison.
            /// </summary>
            public const string CCD_XSD_DOC_TYPE = "xsi:schemaLocation=\"urn:hl7-org:v3 C32_CDA.xsd\"";
            public const string CCDA = "CCDA";
            public const string CCR = "CCR";
            public const string CCR_XSD = "ccrv1.xsd";
            public const string CCR_XSD_DOC_TYPE = "xsi:schemaLocation=\"urn:astm-org:CCR CCRV1.xsd\"";
            public const string CDA_XSD = "cda.xsd";
            public const string CDA_XSD_DOC_TYPE = "xsi:schemaLocation=\"urn:hl7-org:v3 CDA.xsd\"";
            /// <summary>
            /// Same namespace as CDA_XSD_DOC_TYPE but a different schema file, so a check for one
            /// attribute string misses documents that carry the other.
            /// </summary>
            public const string CDA2_XSD_DOC_TYPE = "xsi:schemaLocation=\"urn:hl7-org:v3 cda_l10n.xsd\"";
            public const string CLINICAL_DOCUMENT_END = "</ClinicalDocument>";
            public const string DIV_END = "</div>";
            public const string DIV_START = "<div>";
            public const string FETCH_SERVICE_PROG_ID = "ISI_Fetch_Service.ISI_Fetch";
            public const string FILTER_INTERNAL_CCDA_TYPE = "ImgDesc=CLIN";
            public const string HTM = "HTM";
            public const string IMG = "IMG";
            public const string PDF = "PDF";
            public const string PDF_RESPONSIBLE_PARTY = "External Responsible Party";
            public const string PDF_SOURCE = "External Organization";
            public const string SCHEMA_LOCATION = "xsi:schemaLocation";
            public const string SPAN_CLASS_C = "<span class=\"c\">";
            public const string SPAN_CLASS_NA = "<span class=\"na\">";
            public const string SPAN_CLASS_S = "<span class=\"s\">";
            public const string SPAN_END = "</span>";
            /// <summary>
            /// Uses two separators. Splitting on the caret gives "CCD-SUMMARY" and "CCD|110", and
            /// the second part still contains the pipe.
            /// </summary>
            public const string TYPE_INDEX = "CCD-SUMMARY^CCD|110";
            public const string XML = "XML";
            /// <summary>
            /// Declares only the version, with no encoding. An exact-text check against it fails
            /// for a declaration that adds an encoding or uses single quotes.
            /// </summary>
            public const string XML_HEADER = "<?xml version=\"1.0\"?>";
            /// <summary>
            /// Only the opening of a processing instruction, so a prefix or Contains check matches
            /// any of the three *_STYLE_SHEET instructions below.
            /// </summary>
            public const string XML_STYLE_SHEET = "<?xml-stylesheet";
            /// <summary>
            /// Each *_STYLE_SHEET href names its file in upper case, e.g. CCD.xsl, while each
            /// *_STYLE_SHEET_TYPE is lower case, e.g. ccd.xsl. Comparing the two needs a
            /// case-insensitive test.
            /// </summary>
            public const string CCD_STYLE_SHEET = "<?xml-stylesheet type=\"text/xsl\" href=\"CCD.xsl\"?>";
            public const string CCD_STYLE_SHEET_TYPE = "ccd.xsl";
            public const string CCR_STYLE_SHEET = "<?xml-stylesheet type=\"text/xsl\" href=\"CCR.xsl\"?>";
            public const string CCR_STYLE_SHEET_TYPE = "ccr.xsl";
            public const string CDA_STYLE_SHEET = "<?xml-stylesheet type=\"text/xsl\" href=\"CDA.xsl\"?>";
            public const string CDA_STYLE_SHEET_TYPE = "cda.xsl";
        }

        public static class FileExtenstions
        {
            /// <summary>
            /// Includes the leading dot, unlike SaveAsFileExtenstions.PDF and XML.
            /// </summary>
            public const string PDF = ".pdf";
            /// <summary>
            /// A URL fragment of viewer options that goes after the file name, e.g. "a.pdf" +
            /// PDF_NO_TOOLBAR. It already starts with "#", so no separator is added.
            /// </summary>
            public const string PDF_NO_TOOLBAR = "#toolbar=0&navpanes=0&statusbar=0&messages=0";
            public const string XML = ".xml";
        }

        public static class GridElements
        {
            public const string PROVIDER_TYPE = "ProviderType";
            public const string RESPONSIBLE_PARTY = "ResponsibleParty";
            public const string SOURCE = "Source";
        }

        public static class InactivateAllergy
        {
            /// <summary>
            /// Its text has no placeholders, so it reads the same whichever allergy failed.
            /// </summary>
            public const string INACTIVATE_ALLERGY_MESSAGE = "Problem Inactivating Allergy.  Contact your system administator.";
            /// <summary>
            /// Both reasons reappear inside ReconciledAction texts. However,
            /// RPMS_INACTIVATE_REACTION_IS_TOLERABLE writes "is" in lower case, so only a
            /// case-insensitive search finds REACTION_IS_TOLERABLE there, while NO_LONGER_ALLERGIC
            /// matches either way.
            /// </summary>
            public const string NO_LONGER_ALLERGIC = "No Longer Allergic";
            public const string REACTION_IS_TOLERABLE = "Reaction Is Tolerable";
        }

        /// <summary>
        /// DONT_ADD_REDUNDANT and DONT_ADD_NOT_CLINICALLY_SIGNIFICANT are lower-case variants of
        /// the ReconciledAction texts "CCDA: Do Not Add, Redundant" and "CCDA: Do Not Add, Not
        /// Clinically Significant", so ordinal equality between the two groups is false.
        /// </summary>
        public static class MenuOptions
        {
            public const string DONT_ADD_NOT_CLINICALLY_SIGNIFICANT = "CCDA: Do not add, not clinically significant";
            public const string DONT_ADD_REDUNDANT = "CCDA: Do not add, redundant";
            public const string FULL_CCD = "FULL CCD";
            public const string FULL_CCR = "FULL CCR";
            public const string FULL_CDA = "FULL CCDA";
            public const string VIEW_DETAILS = "View Details";
        }

        public static class ProgramIDs
        {
            public const string ENCOUNTER = "CSS_Encounter.Encounter";
            public const string PATIENT = "CSS_Patient.Patient";
            public const string USER = "CSS_User.User";
        }

        /// <summary>
        /// Outcome texts for reconciled rows. The entries shared with CirMedStatus carry identical
        /// text. RPMS_ADD and CCDA_ADD are shorter forms, so a StartsWith test on RPMS_ADD also
        /// matches RPMS_ADD_NV and RPMS_ADD_OP: "RPMS: Add Outside" starts with "RPMS: Add".
        /// </summary>
        public static class ReconciledAction
        {
            public const string RPMS_ADD = "RPMS: Add";
            public const string RPMS_CHANGED = "RPMS: Changed";
            public const string RPMS_DISCONTINUED = "RPMS: Discontinued";
            public const string RPMS_ENTERED_IN_ERROR = "RPMS: Entered in Error";
            public const string RPMS_INACTIVATE_NO_LONGER_ALLERGIC = "RPMS: Inactivate No Longer Allergic";
            public const string RPMS_INACTIVATE_REACTION_IS_TOLERABLE = "RPMS: Inactivate Reaction is Tolerable";
            public const string RPMS_REACTIVATE = "RPMS: Reactivate";
            public const string RPMS_REVIEWED_NO_ACTION = "RPMS: Reviewed, No Action";
            public const string RPMS_ADD_NV = "RPMS: Add Outside";
            public const string RPMS_ADD_OP = "RPMS: Add Outpatient";
            public const string RPMS_RENEW = "RPMS: Renew";
            public const string CCDA_ADD = "CCDA: Add";
            public const string CCDA_ADD_NV = "CCDA: Add Outside";
            public const string CCDA_ADD_OP = "CCDA: Add Outpatient";
            public const string CCDA_DONT_ADD_DUPLICATE = "CCDA: Do Not Add, Redundant";
            public const string CCDA_DONT_ADD_DISCONTINUE = "CCDA: Do Not Add, Discontinued";
            public const string DONT_ADD_NOT_CLINICALLY_SIGNIFICANT = "CCDA: Do Not Add, Not Clinically Significant";
        }

        /// <summary>
        /// Same text as CirContextMenuItems.ACTIVE and INACTIVE, so a value from either group
        /// compares equal to its twin in the other.
        /// </summary>
        public static class RecordStatus
        {
            public const string ACTIVE = "ACTIVE";
            public const string INACTIVE = "INACTIVE";
        }

        public static class ResetButtonLabel
        {
            public const string ADVERSE_REACTIONS = "Reset Adverse Reactions Data";
            public const string MEDICATIONS = "Reset Medication Data";
            public const string PROBLEMS = "Reset Problem Data";
        }

        /// <summary>
        /// Server call names made of two words joined by one space. They must match the server-side
        /// names exactly, including case and the space, and the compiler cannot check them.
        /// </summary>
        public static class RpcCalls
        {
            public const string ADVERSE_EVENT_CODES = "BEHOARMU SNOMED";
            public const string ADD_ALLERGY_SAVE = "BEHOART SAVE";
            public const string ADVERSE_REACTION_DUPLICATE_CHECK = "BEHOART DUPCHK";
            public const string ADVERSE_REACTIONS_DETAIL = "BEHOARCV DETAIL";
            public const string ADVERSE_REACTIONS_LIST = "BEHOARCV LIST";
            public const string ALL_SIGNS_SYMPTOMS = "ORWDAL32 SYMPTOMS";
            public const string ALLERGY_ISSUE = "ORWDXC MANUAL";
            public const string ALLERGY_MATCH = "ORWDAL32 ALLERGY MATCH";
            public const string ALLERGY_DATA = "ORWDAL32 DEF";
            public const string CHECK_IS_ASTHMA_CODE = "BGOASLK CHKASM";
            public const string CIR_GET = "BEHOCIR1 PTCCD";
            public const string CIR_SET = "BEHOCIR SET";
            public const string CURRENT_ALLERGIES = "BEHORXFN OCALL";
            public const string CURRENT_SYMPTOMS = "ORQQAL LIST";
            public const string GET_ASTHMA_CLASSIFICATIONS = "BGOPROB GET CLASS";
            public const string INFORMATION_SOURCES = "BEHOARMU REASONS";
            public const string MEDS_DETAIL = "BEHORXCV DETAIL";
            public const string MEDS_LIST = "BEHORXCV LIST";
            public const string PROBLEMS_DETAIL = "BGOPRDD DETAIL";
            public const string PROBLEMS_LIST = "BGOPROB GET";
            public const string USER_INFO = "BEHOUSCX USERINFO";
            public const string VISIT_LIST = "BEHOENCX VISITLST";
        }

        /// <summary>
        /// Field labels without trailing colons, unlike RpmsProblemVars and AdverseReactionVars.
        /// </summary>
        public static class RpmsMedicationVars
        {
            public const string SIG = "Sig";
            public const string SCHEDULE = "Schedule";
            public const string QUANTITY = "Quantity";
            public const string REFILLS_REMAINING = "Refills Remaining";
            public const string STATUS = "Status";
            public const string START_DATE = "Start Date";
            public const string ROUTE = "Route";
            public const string PRESCRIBER = "Prescriber";
            public const string RXNORM_CODE = "RxNorm Code";
            public const string ORDER_ID = "Order #";
            public const string TOTAL_DOSE = "Total Dose";
            public const string IV_INFUSION_RATE = "Infusion Rate";
            public const string IV_SOLUTION = "Solution";
        }

        /// <summary>
        /// Each label keeps its trailing colon, so a line such as "Status: ACTIVE" starts with
        /// STATUS. The text after the label still begins with a space and needs trimming to give
        /// "ACTIVE".
        /// </summary>
        public static class RpmsProblemVars
        {
            public const string CONCEPT = "Concept CT:";
            public const string DESCRIPTION = "Desc CT:";
            public const string ENTERED = "Date Entered:";
            public const string ID = "ID:";
            public const string MAPPED_ICD = "Mapped ICD:";
            public const string ONSET = "Date of Onset:";
            public const string PROBLEM = "Problem:";
            public const string RECORDED_BY = "Recorded By:";
            public const string STATUS = "Status:";
        }

        public static class SaveAsFileExtenstions
        {
            /// <summary>
            /// Uses the file dialog filter format of description|pattern pairs, which gives two
            /// choices. The dialog's FilterIndex is 1-based, so index 1 selects XML and index 2
            /// selects PDF. PDF and XML below omit the dot, as a dialog's DefaultExt expects.
            /// </summary>
            public const string FILTER = "XML File (.xml)|*.xml|PDF Image (.pdf)|*.pdf";
            public const string PDF = "pdf";
            public const string XML = "xml";
        }

        public static class Sources
        {
            public const string EXTERNAL_SOURCE = "EXTERNAL SOURCE";
        }

        public static class UserMessages
        {
            public const string ADVERSE_REACTION_USER_TEXT = "Waiting for symptoms to load.";
            public const string SELECT_PATIENT = "Please select a patient.";
            public const string SELECT_VISIT = "Please select a visit.";
        }

        public static class WindowName
        {
            /// <summary>
            /// Identifiers without spaces, each distinct from the caption text in WindowTitles.
            /// </summary>
            public const string CREATE_ADVERSE_REACTION = "CreateAdverseReaction";
            public const string HEALTH_SUMMARY = "HealthSummary";
            public const string SELECT_VISIT = "SelectVisit";
            public const string VIEW_ALLERGY_DETAIL = "ViewAllergyDetail";
            public const string VIEW_MEDICATION_DETAIL = "ViewMedicationDetail";
            public const string VIEW_PROBLEM_DETAIL = "ViewProblemDetail";
        }

        public static class WindowTitles
        {
            public const string CCDA_SELECTION = "CCDA Selection";
            public const string CCDA_TITLE_CLINICAL_SUMMARY = "CCDA - Clinical Summary";
            public const string CCDA_TITLE_TRANSITION_OF_CARE = "CCDA - Transition of Care";
            public const string CREATE_ADVERSE_REACTION = "Add Adverse Reaction";
            public const string EDIT_ADVERSE_REACTION = "Edit Adverse Reaction";
            public const string SELECT_DOCUMENT = "CIR Tool";
            public const string VIEW_ALLERGY_DETAILS = "View Allergy Details";
            public const string VIEW_MEDICATION_DETAILS = "View Medication Details";
            public const string VIEW_PROBLEM_DETAILS = "View Problem Details";
        }

        public static class XParameters
        {
            /// <summary>
            /// Setting names containing spaces, compared as exact text. These two members use
            /// PascalCase names, unlike the rest of the group constants.
            /// </summary>
            public const string ShowInactiveRecords = "BEH CIR SHOW INACTIVE RECORDS";
            public const string CdaDisplayConfig = "BEH CIR CDA DISPLAY CONFIG";
        }

        public static class XmlCharacterEncoding
        {
            /// <summary>
            /// NEW_ENCODING and OLD_ENCODING differ in tag case (meta versus META), in charset, and
            /// in the space after the semicolon. An ordinal replace of OLD_ENCODING therefore acts
            /// only on text written exactly that way, and neither tag is self-closed.
            /// </summary>
            public const string NEW_ENCODING = "<meta http-equiv=\"Content-Type\" content=\"text/html;charset=UTF-8\">";
            public const string OLD_ENCODING = "<META http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">";
        }

        public static class XmlTextLength
        {
            /// <summary>
            /// A count of characters rather than bytes. For text compared against string.Length, a
            /// 60-character description exceeds it by 10.
            /// </summary>
            public const int CCDA_TOC_DESCRIPTION_LENGTH = 50;
        }
    }
}
