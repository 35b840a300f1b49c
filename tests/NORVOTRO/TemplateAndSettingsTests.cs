/*
 * Checks template reading, field loading and user parameters against scripted replies. Boilerplate
 * read by one call is passed on to the text call. A loaded field is kept after its first load, and
 * settings are read and written as parameters whose names and levels show in the recorded calls.
 * The last test requires an id to match a whole first piece.
 */
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Templates;
using Tests.Support;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>Templates for instruction text and the settings kept as parameters.</summary>
    public class TemplateAndSettingsTests
    {
        [Fact]
        public void TemplatesAndTheirFieldsAreReadFromTheServer()
        {
            Server.Context();
            Server.Replies(
                "== CIAVMRPC GETPARLI\n21^ASTHMA ACTION PLAN\n" +
                "== TIU TEMPLATE GETITEMS\n22^T^A^INHALER USE\n" +
                "== TIU TEMPLATE GETBOIL\nUse the inhaler {FLD:TIMES} a day.\n" +
                "== TIU TEMPLATE GETTEXT\n2\nUse the inhaler twice a day.\nRinse your mouth.\n" +
                "== TIU FIELD LOAD\n31\nTIMES^R^0^0^^^2^1\nD^How often\nI^once\nI^twice\nU^http://example.invalid\n");

            // The argument becomes part of the parameter name asked for, and the rows come back as
            // sent.
            Assert.Equal(new[] { "21^ASTHMA ACTION PLAN" }, ProblemRepos.GetTemplates("CAREPLAN"));
            Assert.Equal(new[] { "BGO IPL CAREPLAN TEMPLATE | ALL | N | 3" }, Server.Calls("CIAVMRPC GETPARLI"));
            Assert.Equal(new[] { "22^T^A^INHALER USE" }, TemplateRepo.GetTemplateChildren("21"));
            var boilerplate = TemplateRepo.GetTemplateBoilerplate("22");
            // The reply's first line, the count 2, is not part of the returned text.
            Assert.Equal(new[] { "Use the inhaler twice a day.", "Rinse your mouth." }, TemplateRepo.GetTemplateText(boilerplate));
            Assert.EndsWith(" | [1,0\u0001Use the inhaler {FLD:TIMES} a day.]", Server.Calls("TIU TEMPLATE GETTEXT")[0]); // patient | visit | numbered lines

            var field = TemplateField.GetTemplateField("TIMES", false);
            Assert.Equal(TemplateFieldType.DftRadioButtons, field.FldType);
            Assert.Equal(new[] { "once", "twice" }, field.Items);
            Assert.Equal("http://example.invalid", field.URL);
            Assert.True(field.Required);
            Assert.Same(field, TemplateField.GetTemplateField("TIMES", false)); // kept: asked once
            Assert.Equal(new[] { "TIMES" }, Server.Calls("TIU FIELD LOAD"));

            // The field tag is dropped but the spaces around it stay, so two spaces remain; the
            // resolve below does the same.
            Assert.Equal("Left  arm", TemplateField.StripEmbedded("Left {FLD:SIDE} arm"));
            Assert.Equal("Use the inhaler  a day.", TemplateField.ResolveTemplateFields(boilerplate[0], true));
        }

        [Fact]
        public void SettingsAreKeptAsUserParameters()
        {
            Server.Context();
            Server.Replies("== CIAVMRPC GETPAR ?? EYE\n1\n== CIAVMRPC GETPAR ?? CORE\nChronic,1;Subacute,0;\n");

            Assert.True(ProblemRepos.GetIncludeEyeRelated());
            ProblemRepos.SetIncludeEyeRelated(false);
            Assert.Equal("Chronic,1;Subacute,0;", ProblemRepos.GetCoreTabSettings());
            ProblemRepos.SetCoreTabSettings("Chronic,1;Subacute,1;");
            ProblemRepos.SetAppSettings("COLUMNS", "IPL", "OnsetDate,1;");
            ProblemRepos.GetAppSettings("COLUMNS", "IPL");

            // The two GETPAR replies are headed EYE and CORE, the parameters they answer; app
            // settings send IPL before COLUMNS, the reverse of the argument order.
            Assert.Equal(new[] { "BGO IPL EYE DX | ALL", "BGO IPL CORE TABS | ALL", "BEH PARAMETER | IPL | COLUMNS" }, Server.Calls("CIAVMRPC GETPAR"));
            // false goes as 0 and both user settings carry USR, while the app setting puts its
            // value before IPL and COLUMNS.
            Assert.Equal(new[] { "BGO IPL EYE DX | 0 | USR", "BGO IPL CORE TABS | Chronic,1;Subacute,1; | USR", "BEH PARAMETER | OnsetDate,1; | IPL | COLUMNS" }, Server.Calls("CIAVMRPC SETPAR"));
        }

        [Fact]
        public void ATemplateIdFindsOnlyItsOwnRecordNotOneItPrefixes()
        {
            Server.Context();
            Server.Replies(
                "== TIU TEMPLATE GETROOTS\n1^R^A^SHARED TEMPLATES\n" +
                "== TIU TEMPLATE GETITEMS\n22^T^A^INHALER USE\n2^T^A^PEAK FLOW\n");

            // Id 2 must match the PEAK FLOW row and not 22, whose text starts with the same digit.
            Assert.Equal("2^T^A^PEAK FLOW", TemplateRepo.TemplateIDInfo("2"));
        }
    }
}
