/*
 * Holds the fixed strings the viewer uses to recognise, style and rebuild clinical documents. It
 * names the stylesheet resource for each document format, the tag fragments that bound the
 * structured body and its sections, and the extensions, closing markers, schema locations and
 * stylesheet declarations used on fetched documents. Every value is a compile-time constant except
 * the CDA2 companion file list. That list is a readonly array, so its reference is fixed but its
 * elements can still be reassigned at run time.
 */
using CDACommon.Debug;
using CDACommon.Service.Message;
using MSC.VC.Common;
using System.Collections.Concurrent;

namespace CDACommon
{
    /// <summary>
    /// Constant values, etc.
    /// </summary>
    public static class Keys
    {
        /// <summary>
        /// Each nested class names the main stylesheet resource for one document format, and only
        /// CDA2 also lists companion files that go with its stylesheet.
        /// </summary>
        public static class StyleResourceNames
        {
            public static class CDA2
            {
                public const string StyleSheet = "CDA_401.xsl";
                /// <summary>
                /// These files are needed next to CDA_401.xsl, so any code that loads that
                /// stylesheet should load every entry here as well.
                /// </summary>
                public static readonly string[] OtherStyleFiles = new string[] { "cda_l10n.xml", "cda_l10n.xsd", "cda_l10n.xsl" };
            }

            public static class CCD
            {
                public const string StyleSheet = "CCD.xslt";
            }

            public static class CCDA
            {
                public const string StyleSheet = "CDA_GARRALIN.xsl";
            }

            public static class CCR
            {
                public const string StyleSheet = "CCR.xslt";
            }

            public static class CDA1
            {
                public const string StyleSheet = "CDA.xslt";
            }
        }

        public static class CcdaXmlTags
        {
            /// <summary>
            /// This has no closing "&gt;", so it matches the opening tag even when it carries
            /// attributes, while COMPONENT_START and SECTION_START only match bare tags.
            /// </summary>
            public const string STRUCTURED_BODY_START = "<structuredBody";
            public const string STRUCTURED_BODY_END = "</structuredBody>";
            public const string COMPONENT_START = "<component>";
            public const string COMPONENT_END = "</component>";
            public const string SECTION_START = "<section>";
            public const string SECTION_END = "</section>";
            /// <summary>
            /// Closes structuredBody, then its component, then the document, innermost first, so it
            /// can be appended to text that ends inside the structured body.
            /// </summary>
            public const string FOOTER = "</structuredBody></component></ClinicalDocument>";
            public const string TITLE_END = "</title>";
            public const string HEAD_END = "</thead>";
            public const string TABLE_END = "</table>";
            public const string TEXT_END = "</text>";
            public const string TR_START = "<tr>";
            public const string TR_END = "</tr>";
            public const string TD_START = "<td>";
            public const string TD_END = "</td>";
        }

        public static class FetchService
        {
            public const string TYPE_INDEX = "CCD-SUMMARY^CCD|110";

            //Extensions
            public const string PDF = "PDF";
            public const string IMG = "IMG";
            public const string ABS = "ABS";
            public const string HTM = "HTM";
            public const string XML = "XML";

            //XML
            public const string CLINICAL_DOCUMENT_END = "</ClinicalDocument>";
            public const string XML_HEADER = "<?xml version=\"1.0\"?>";

            //XML Stylesheets and XSD Document Types
            public const string CDA_STYLE_SHEET = "<?xml-stylesheet type=\"text/xsl\" href=\"CDA.xsl\"?>";
            public const string CCD_STYLE_SHEET = "<?xml-stylesheet type=\"text/xsl\" href=\"CCD.xsl\"?>";
            public const string CCR_STYLE_SHEET = "<?xml-stylesheet type=\"text/xsl\" href=\"CCR.xsl\"?>";
            public const string CDA_XSD_DOC_TYPE = "xsi:schemaLocation=\"urn:hl7-org:v3 CDA.xsd\"";
            public const string CDA2_XSD_DOC_TYPE = "xsi:schemaLocation=\"urn:hl7-org:v3 cda_l10n.xsd\"";
            public const string CCD_XSD_DOC_TYPE = "xsi:schemaLocation=\"urn:hl7-org:v3 C32_CDA.xsd\"";
            public const string CCR_XSD_DOC_TYPE = "xsi:schemaLocation=\"urn:astm-org:CCR CCRV1.xsd\"";
            /// <summary>
            /// SCHEMA_LOCATION and XML_STYLE_SHEET stop before any value, so they find an existing
            /// attribute or instruction whatever it points to.
            /// </summary>
            public const string SCHEMA_LOCATION = "xsi:schemaLocation";
            public const string XML_STYLE_SHEET = "<?xml-stylesheet";

            /// <summary>
            /// These are lowercase schema file names, unlike the mixed-case names in the
            /// *_XSD_DOC_TYPE declarations, so matching against them needs lowercased input.
            /// </summary>
            public const string CDA_XSD = "cda.xsd";
            public const string CCD_XSD = "c32_cda.xsd";
            public const string CCR_XSD = "ccrv1.xsd";

            public const string CDA_STYLE_SHEET_TYPE = "cda.xsl";
            public const string CCD_STYLE_SHEET_TYPE = "ccd.xsl";
            public const string CCR_STYLE_SHEET_TYPE = "ccr.xsl";

            public const string SPAN_END = "</span>";
            public const string DIV_END = "</div>";
            public const string DIV_START = "<div>";

            //CSS
            public const string SPAN_CLASS_NA = "<span class=\"na\">";
            public const string SPAN_CLASS_S = "<span class=\"s\">";
            public const string SPAN_CLASS_C = "<span class=\"c\">";

            //Objects Names
            public const string FETCH_SERVICE_PROG_ID = "ISI_Fetch_Service.ISI_Fetch";

            //Body Types
            public const string CCDA = "CCDA";
            public const string CCD = "CCD";
            public const string CCR = "CCR";

            //Constant values
            public const string PDF_RESPONSIBLE_PARTY = "External Responsible Party";
            public const string PDF_SOURCE = "External Organization";
            /// <summary>
            /// This is a single key=value filter string.
            /// </summary>
            public const string FILTER_INTERNAL_CCDA_TYPE = "ImgDesc=CLIN";
        }

        public static class XParParameters
        {
            public const string SectionOrder = "BEH CDA SECTION ORDER";
        }
    }
}
