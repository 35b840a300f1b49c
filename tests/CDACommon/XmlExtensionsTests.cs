/*
 * Checks the XmlElement path helpers on an HL7 v3 entry whose elements sit in a default namespace.
 * Child and Children take slash-separated element names, and Attr and FirstAttr end such a path
 * with @attribute. A plain name reads an attribute of the element itself.
 */
using System.Linq;
using System.Xml;
using CDACommon.Extensions;
using Xunit;

namespace Tests.CDACommon
{
    public class XmlExtensionsTests
    {
        [Fact]
        public void PathsNameElementsAndAttributesByLocalName()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<entry xmlns='urn:hl7-org:v3' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><substanceAdministration negationInd='false'>" +
                        "<effectiveTime xsi:type='TS' value='20240101'/><effectiveTime xsi:type='IVL_TS'><low value='20240102'/></effectiveTime>" +
                        "<routeCode displayName='ORAL'/></substanceAdministration></entry>");
            var admin = doc.DocumentElement.Child("substanceAdministration");

            Assert.Equal("ORAL", admin.Attr("routeCode/@displayName"));
            Assert.Equal("false", admin.Attr("negationInd"));
            Assert.Equal("20240102", admin.Attr("effectiveTime/low/@value"));
            // A prefixed name such as xsi:type is read from each effectiveTime, in document order.
            Assert.Equal(new[] { "TS", "IVL_TS" }, admin.Children("effectiveTime").Select(e => e.Attr("xsi:type")));
            // FirstAttr tries its paths in turn and answers with the first one that gives a value.
            // No high element exists, so the low value answers.
            Assert.Equal("20240102", doc.DocumentElement.FirstAttr("substanceAdministration/high/@value", "substanceAdministration/effectiveTime/low/@value"));
            // A missing attribute reads as an empty string, not null.
            Assert.Equal("", admin.Attr("doseQuantity/@value"));
            Assert.Null(admin.Child("consumable/manufacturedProduct"));
            // consumable is absent, so Child gives null, and Attr on that null still returns an
            // empty string.
            Assert.Equal("", admin.Child("consumable").Attr("@code"));
        }
    }
}
