/*
 * Points SnomedService at a small data file through the HOST_SNOMED environment variable, then
 * checks lookups against its two rows. Each lookup is expected to return text starting with the
 * matching row, and an empty string when no row matches.
 */
using System;
using System.IO;
using CDACommon.VueCentric;
using Xunit;

namespace Tests.CDACommon
{
    public class SnomedServiceTests
    {
        [Fact]
        public void LookupsGoToTheHostsSnomedService()
        {
            var data = Path.Combine(Path.GetTempPath(), "snomed-" + Guid.NewGuid().ToString("N") + ".txt");
            // Fields are separated by ^, with the description third. "diabetes", "E11.9" and "Type
            // 2" each match only the second row.
            File.WriteAllText(data, "1^195967001^Asthma^J45.909^~^0^CHRONIC^0\n2^44054006^Type 2 diabetes mellitus^E11.9^~^0^CHRONIC^0\n");
            Environment.SetEnvironmentVariable("HOST_SNOMED", data);

            Assert.True(SnomedService.IsAvailable);
            Assert.StartsWith("1^195967001^Asthma", SnomedService.Execute());
            Assert.StartsWith("2^44054006", SnomedService.Execute("diabetes"));
            Assert.StartsWith("2^44054006", SnomedService.ExecuteICD9toSNMD("E11.9", "", ""));
            // Lowercase "asthma" still matches "Asthma", so this lookup ignores case.
            Assert.StartsWith("1^195967001", SnomedService.ExecuteLaterality("asthma", true));
            Assert.StartsWith("2^44054006", SnomedService.ExecuteSubList("", "2"));
            Assert.StartsWith("2^44054006", SnomedService.ExecuteSubList("", "", "Type 2"));
            Assert.Equal("", SnomedService.Execute("fracture"));
        }
    }
}
