/*
 * Checks that XParRepository sends its get, set and list requests to the parameter RPCs, using
 * replies scripted per RPC name on the test server and the calls it records.
 */
using CDACommon.VueCentric;
using Tests.Support;
using Xunit;

namespace Tests.CDACommon
{
    public class XParRepositoryTests
    {
        [Fact]
        public void GetSetAndListGoToTheParameterRpcsWithTheLevelCodes()
        {
            Server.Replies("== CIAVMRPC GETPAR\nBY DATE\n== CIAVMRPC SETPAR\n1\n== CIAVMRPC GETPARLI\nALLERGIES\nPROBLEMS\n");
            var repository = new XParRepository();

            Assert.Equal("BY DATE", repository.GetPar("BEH CDA SECTION ORDER"));
            Assert.Equal("1", repository.SetPar("BEH CDA SECTION ORDER", "BY NAME", XParEntity.Division));
            Assert.Equal(new[] { "ALLERGIES", "PROBLEMS" }, repository.GetList("BEH CDA SECTION ORDER", XParEntity.Role));

            // Each recorded call is its parameters joined by " | ". GetPar with no entity sends
            // ALL, Division goes as DIV and Role goes as CLS.
            Assert.Equal(new[] { "BEH CDA SECTION ORDER | ALL" }, Server.Calls("CIAVMRPC GETPAR"));
            Assert.Equal(new[] { "BEH CDA SECTION ORDER | BY NAME | DIV" }, Server.Calls("CIAVMRPC SETPAR"));
            Assert.Equal(new[] { "BEH CDA SECTION ORDER | CLS" }, Server.Calls("CIAVMRPC GETPARLI"));
        }
    }
}
