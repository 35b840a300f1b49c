/*
 * Runs the pick-list repository through one ordered sequence against scripted server replies. It
 * checks both the objects built and the parameter strings each call sends, which Server.Calls
 * lists per call name in the order the calls were made. Lists are read, then items; then a list
 * and an item are saved and deleted, managers are added and removed, lists are merged and queried,
 * and lookups run. Later steps reuse earlier results such as items[0], lists[1] and the list with
 * SIEN 6, so the steps must stay in this order.
 */
using System;
using System.Linq;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using Tests.Support;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>Pick lists, their items, managers and lookups, as the quick-pick screens keep them.</summary>
    public class PickListReposTests
    {
        [Fact]
        public void PickListsAndTheirItemsAreReadAndKept()
        {
            Server.Context();
            // Each "== NAME" header starts the reply rows for the call of that name; RESPIRATORY's
            // second piece, 5, is what the merge below sends for it.
            Server.Replies(
                "== BGOSNOPR GETCATS\nRESPIRATORY^5^CLINIC A^12^^^^^USER,DEMO^3^^^^0^Y^0\nASTHMA CLINIC^6^^^^^^^USER,DEMO^3^^^^0^^1\n" +
                "== BGOSNOPR GETITEMS\n31^Wheezing^1234^56018004^A^4^^^^Symptoms^^R06.2\n32^Asthma^301485011^195967001^E^0^^^^Diseases^^J45.909;J45.20^1\n" +
                "== BGOSNOPR SETCAT\n7\n== BGOSNOPR SETITEM\n33\n== BGOSNOPR SETFREQ\n1\n" +
                "== BGOSNOPR GETMGRS\nUSER,DEMO^3\n== BGOSNOPR SETMGR\n1\n" +
                "== BGOSNOP2 CLONE\n12\n== BGOSNOP2 QUERY\n4^4 problems found\n== BGOSNOP2 UPSTAT\n2\n" +
                "== BGOSNLK GETSUB\nIHS ASTHMA\nIHS DIABETES\n" +
                "== BGOUTL DICLKUP\n12^CLINIC A\n== BEHOPTPL LISTSEL\n3^USER,DEMO\n");

            // The five arguments go as "^12^3^^1^": a leading empty piece, 12 and 3, the zero as
            // an empty piece, true as 1 and the last zero empty again.
            var lists = PickListRepos.LoadPickLists(12, 3, 0, true, 0);
            // Lists come back sorted by name although RESPIRATORY was sent first, so lists[1] is
            // RESPIRATORY, whose Y in the fifteenth piece sets CanUseAsPOV.
            Assert.Equal(new[] { "ASTHMA CLINIC", "RESPIRATORY" }, lists.Select(l => l.Record.Str));
            Assert.True(lists[1].CanUseAsPOV);
            Assert.Equal(new[] { "^12^3^^1^" }, Server.Calls("BGOSNOPR GETCATS"));
            PickListRepos.LoadPickLists(3);
            Assert.Equal("^^^3^^", Server.Calls("BGOSNOPR GETCATS")[1]);

            var items = PickListRepos.LoadPickListItems("5");
            Assert.Equal(new[] { "Asthma", "Wheezing" }, items.Select(i => i.SNOMEDDesc)); // by group, then text
            // Status code E reads as Episodic, the ";" between the ICD codes becomes "|", and the
            // trailing 1 of the Asthma row sets RequireLaterality.
            Assert.Equal("Episodic", items[0].Status);
            Assert.Equal("J45.909|J45.20", items[0].MappedICD);
            Assert.True(items[0].RequireLaterality);
            Assert.Equal(new[] { "5^^^" }, Server.Calls("BGOSNOPR GETITEMS"));

            var list = new PickListRecord { Record = { Str = "ASTHMA CLINIC *", SIEN = "6" }, CanUseAsPOV = true };
            Assert.Equal(7, PickListRepos.SavePickList(list).Code);
            PickListRepos.DeletePickList(list);
            // Saving sends the name without its trailing " *" and CanUseAsPOV as a final Y;
            // deleting sends the name as it stands, the SIEN 6 and a 1 in the seventh piece.
            Assert.Equal(new[] { "ASTHMA CLINIC^0^0^0^3^6^0^0^^^0^0^Y", "ASTHMA CLINIC *^^^^^6^1" }, Server.Calls("BGOSNOPR SETCAT"));

            Assert.Equal(33, PickListRepos.SavePickListItem("6", items[0]).Code);
            PickListRepos.DeletePickListItem(6, 32);
            PickListRepos.SetFreq(6, items[1], 0);
            // Deleting item 32 reuses the save row's layout with only the list and item filled and
            // 1 last, where the save ends in 0.
            Assert.Equal(new[] { "6^195967001^301485011^E^0^Diseases^32^0", "6^^^^^^32^1" }, Server.Calls("BGOSNOPR SETITEM"));
            Assert.Equal(new[] { "6^31^0^0" }, Server.Calls("BGOSNOPR SETFREQ"));
            Assert.Equal(2, ProblemRepos.ResetItemStatuses(6));

            Assert.Equal("USER,DEMO", PickListRepos.GetPickListManagers(list).Single().Str);
            PickListRepos.AddManager(list, new StringId("USER,DEMO", 3));
            PickListRepos.DeleteManager(list, new StringId("USER,DEMO", 3));
            Assert.Equal(new[] { "6^3^1", "6^3^0" }, Server.Calls("BGOSNOPR SETMGR"));

            PickListRepos.MergePickLists(lists[1], list);
            // The source list's 5 goes before the target's 6.
            Assert.Equal(new[] { "5^6" }, Server.Calls("BGOSNOP2 CLONE"));
            var query = new PickListQueryRecord { PickList = list, Provider = new StringId("", 0), ClinicStop = new StringId("", 0), ProviderClass = new StringId("", 0), HospitalLocation = new StringId("CLINIC A", 12), StartDate = new DateTime(2020, 1, 1), EndDate = new DateTime(2020, 12, 31), MaxHits = 50 };
            Assert.Equal("4 problems found", PickListRepos.QueryPickLists(query).Message);
            // Lookups with id 0 go as empty pieces, the location as 12, the dates as FileMan
            // values (2020-01-01 becomes 3200101) and the limit as 50; the message is the reply's
            // second piece.
            Assert.Equal(new[] { "6^^^^12^3200101^3201231^50" }, Server.Calls("BGOSNOP2 QUERY"));

            Assert.Equal(new[] { "IHS ASTHMA", "IHS DIABETES" }, PickListRepos.GetSubSets("IHS"));
            // SubsetImport reports a failure through a WPF message box, so it cannot run under Mono.

            Assert.Equal(new[] { "", "CLINIC A" }, PickListRepos.GetHospitalLocations("CL", 1, 20).Select(s => s.Str));
            Assert.Equal(new[] { "44^^CL^1^20^^I $$ACTHLOC(Y)^^.01" }, Server.Calls("BGOUTL DICLKUP"));
            Assert.Equal(new[] { "", "USER,DEMO" }, PickListRepos.GetProviders("US", 1, -1).Select(s => s.Str));
            Assert.Equal(new[] { "1 | US | 1 | " }, Server.Calls("BEHOPTPL LISTSEL"));
        }
    }
}
