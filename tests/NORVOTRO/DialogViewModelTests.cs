/*
 * Exercises the view models behind the problem list's dialogs. Each test sets CloseCallback,
 * drives properties and commands, and where a caller acts on the answer, makes that caller's
 * repository call and checks the recorded RPC. The file also covers pick list rights, a two-row
 * paged manager lookup, patient paging and the profiling strategy's timed calls. CanManagePickList
 * is static, so tests that depend on it set it first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Performance;
using NORVOTRO.View.PickList;
using NORVOTRO.ViewModel;
using NORVOTRO.ViewModel.PickList;
using Tests.Support;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>
    /// The view models of the problem list's dialogs that load under Mono, each with what its caller
    /// does with the answer. ProblemViewModel and MainViewModel hold WPF fields and cannot load here.
    /// </summary>
    public class DialogViewModelTests
    {
        [Fact]
        public void DeletingAProblemNeedsAReasonAndSendsIt()
        {
            Server.Context();
            Server.Replies("== BGOPROB DEL\n1\n");
            var problem = new ProblemRecord { IEN = 101, ProblemID = "SIT-5" };
            var vm = new ProblemDeleteViewModel { Problem = problem };
            ProblemRecord answer = null;
            // The callback receives the problem on Save and null on Close.
            vm.CloseCallback = p => answer = p;

            // With no reason chosen yet, Save is disabled.
            Assert.False(vm.SaveCommand.CanExecute(null));
            vm.OtherIsChecked = true;
            Assert.False(vm.SaveCommand.CanExecute(null)); // "other" needs its text
            vm.OtherReason = "not this patient's";
            Assert.True(vm.SaveCommand.CanExecute(null));
            // The reasons exclude each other: choosing entered-in-error clears "other", but the
            // typed other text is kept and still sent.
            vm.EnteredInErrorIsChecked = true;
            Assert.False(vm.OtherIsChecked);
            vm.SaveCommand.Execute(null);

            // As MainViewModel.DeleteCommand deletes on the dialog's answer:
            Assert.Same(problem, answer);
            ProblemRepos.DeleteProblem(answer, vm.DeleteType, vm.OtherReason);
            // E is the entered-in-error type, sent with the kept text and the problem ID.
            Assert.Equal(new[] { "101^^E^not this patient's^SIT-5" }, Server.Calls("BGOPROB DEL"));
            vm.CloseCommand.Execute(null);
            Assert.Null(answer);
        }

        [Fact]
        public void TheCalendarAnswersWithTheDateTypedOrChosen()
        {
            var answers = new List<IPDate>();
            var vm = new CalendarVM { CloseCallback = answers.Add };

            // Setting AdjustValue answers at once. T-3 means today minus three days.
            vm.AdjustValue = "T-3";
            Assert.Equal(IPDate.ToIPDate(DateTime.Today.AddDays(-3).ToShortDateString()).Display, answers.Last().Display);
            // A month and year without a day gives an imprecise date.
            vm.AdjustValue = "3/2020";
            Assert.True(answers.Last().Imprecise);
            vm.CloseCommand.Execute(null);
            Assert.Null(answers.Last());
        }

        [Fact]
        public void CommentsAreWrittenAndMarkedForDeletionUntilTheProblemIsSaved()
        {
            Server.Context();
            Server.Replies("== BGOPRBN SET\n101^9^1^3^Stable^A^3200115^3^101-3\n== BGOPRBN DEL\n1\n");
            var comment = new CommentRecord { ProblemIEN = 101, FacilityIEN = 1 };
            var vm = new CommentViewModel { Comment = comment };
            CommentRecord answer = null;
            vm.CloseCallback = c => answer = c;

            vm.Narrative = "ok";
            // Two characters are too few.
            Assert.False(vm.SaveCommand.CanExecute(null)); // four characters at least
            // A 161-character narrative is refused, and the earlier text stays.
            vm.Narrative = new string('x', 161);
            Assert.Equal("ok", vm.Narrative); // over 160 is refused
            vm.Narrative = "Stable";
            // 160 less the six characters of "Stable" leaves 154.
            Assert.Equal("Chars left: 154", vm.CharsLeft);
            vm.SaveCommand.Execute(null);
            Assert.Equal("Stable", answer.Narrative);

            // A comment read from the server is shown; marking it deleted flags it for the save.
            Assert.Equal(RPCPrepareAction.JustShow, comment.DBFlag);
            // The saved record is built from the SET reply. Its 9 is the comment number used by
            // the delete.
            var saved = ProblemRepos.AddCommentRecord(answer);
            // DeleteThis toggles: the first call marks the comment for deletion, the second takes
            // the mark back.
            var mark = new DeleteManager(saved.CommentStatus);
            saved.CommentStatus = mark.DeleteThis();
            Assert.Equal(RPCPrepareAction.Delete, saved.DBFlag);
            ProblemRepos.DeleteCommentRecord(saved);
            // The delete sends problem 101, facility 1 and comment 9.
            Assert.Equal(new[] { "101^1^9" }, Server.Calls("BGOPRBN DEL"));
            saved.CommentStatus = mark.DeleteThis(); // taken back
            Assert.Equal(RPCPrepareAction.JustShow, saved.DBFlag);
        }

        [Fact]
        public void TreatmentsAreOfferedByGroupWithTheProblemsOwnSelected()
        {
            Server.Context();
            // The last piece of each row is its group. An empty group falls under OTHER.
            Server.Replies("== BGOSNLK TREAT\nINHALER^11^281789004^^A^MEDICATION\nSPACER^12^182840001^^A^DEVICE\nSMOKING ADVICE^13^225323000^^A^\n");
            var own = new TreatmentRecord { IEN = 61, SNOMEDConceptID = "281789004", IsSelected = true };
            var vm = new TreatmentSelectViewModel { Problem = new ProblemRecord { Treatments = { own } } };
            List<TreatmentRecord> answer = null;
            vm.CloseCallback = t => answer = t;

            Assert.Equal(new[] { "MEDICATION", "DEVICE", "OTHER" }, vm.TreatmentItems.Select(g => g.Group));
            // The problem's own treatment takes the place of the looked-up row with the same
            // concept, and takes that row's group.
            Assert.Same(own, vm.Treatments.Single(t => t.SNOMEDConceptID == "281789004"));
            Assert.Equal("MEDICATION", own.Group);
            vm.SaveCommand.Execute(null);
            // Only the problem's own treatment is selected, so the answer selects IEN 61 alone.
            Assert.Equal(new[] { 61L }, answer.Where(t => t.IsSelected).Select(t => t.IEN));
        }

        [Fact]
        public void DeletingACarePlanItemAsksAReasonOnlyForASignedOne()
        {
            Assert.False(new CarePlanDeleteViewModel().SaveCommand.CanExecute(null)); // signed (the default)
            // An unsigned item can be deleted without a reason.
            Assert.True(new CarePlanDeleteViewModel { LogicalDelete = false }.SaveCommand.CanExecute(null));
        }

        [Fact]
        public void ASubsetNameLosesOnlyAPickPrefixAndItsSeparator()
        {
            Server.Context();
            Server.Replies("== BGOSNLK GETSUB\nPICK ASTHMA\n");
            var vm = new SubsetImportViewModel(new ObservableCollection<PickListRecord>());

            // Only "PICK" followed by its separator is stripped. PICKUP has no separator, and PICK
            // alone has nothing after it.
            vm.SelectedSubset = "PICK ASTHMA";
            Assert.Equal("ASTHMA", vm.NewName);
            vm.SelectedSubset = "PICKUP LIST";
            Assert.Equal("PICKUP LIST", vm.NewName);
            vm.SelectedSubset = "PICK";
            Assert.Equal("PICK", vm.NewName);
        }

        [Fact]
        public void PickListItemsAreChosenByTheRulesOfTheList()
        {
            Server.Context();
            Server.Replies("== BGOUTL CHKSEC\n0|1|0|0^0~\n");
            var vm = new PickListViewModel { Problems = new ObservableCollection<ProblemRecord>(), SinglePLItem = true };
            PickListViewModel.CanManagePickList = true; // saving allowed, as Init leaves it when the check passes

            // The keys are sent as PROVIDER|BGOZ CAC|BGOZ VIEW ONLY|BGOZ VPOV EDIT with the
            // parameter after ^. The reply 0|1|0|0^0 grants only BGOZ CAC, so the edit message
            // comes back.
            Assert.Equal("You do not have either the 'PROVIDER' or the 'BGOZ VPOV EDIT' security keys, thus you cannot make modifications.",
                vm.InitSecurity("BGO DISABLE POV EDITING", "BGOZ VPOV EDIT"));
            Assert.True(PickListRepos.HasCACKey);
            Assert.Equal(new[] { "PROVIDER|BGOZ CAC|BGOZ VIEW ONLY|BGOZ VPOV EDIT^BGO DISABLE POV EDITING" }, Server.Calls("BGOUTL CHKSEC"));

            // Choosing an item (SelectedItem) may open a problem, which cannot load here.
            var knee = new ItemRecord { SNOMEDConceptID = "80394007", SNOMEDDescID = "2", RequireLaterality = true, IsSelected = true };
            // The knee item requires laterality, so Save stays off until its LateralityInfo has a
            // concept.
            vm.PickListItems = new ObservableCollection<ItemRecord> { new ItemRecord { SNOMEDConceptID = "56018004" }, knee };
            Assert.False(vm.SaveCommand.CanExecute(null)); // laterality first
            knee.LateralityInfo.SNOMEDConceptID = "7771000";
            Assert.True(vm.SaveCommand.CanExecute(null));

            List<ItemRecord> answer = null;
            vm.CloseCallback = items => answer = items;
            // Save as POV answers with the one selected item, marked SetToPOV.
            vm.SaveAsPOVCommand.Execute(null);
            Assert.True(answer.Single().SetToPOV);
        }

        [Fact]
        public void APickListUserWithoutTheRightsCanNeitherSaveNorManage()
        {
            var vm = new PickListViewModel();
            vm.PickListItems = new ObservableCollection<ItemRecord> { new ItemRecord { SNOMEDConceptID = "56018004", IsSelected = true } };

            // As Init leaves the flag when the security check denies (Init itself needs WPF).
            PickListViewModel.CanManagePickList = false;
            Assert.False(vm.SaveCommand.CanExecute(null));
            Assert.False(vm.ManageQuickPickCommand.CanExecute(null));
            PickListViewModel.CanManagePickList = true;
            Assert.True(vm.SaveCommand.CanExecute(null));
            Assert.True(vm.ManageQuickPickCommand.CanExecute(null));
        }

        [Fact]
        public void WithNoPickListSavingAsPOVIsOff()
        {
            PickListViewModel.CanManagePickList = true;
            var vm = new PickListViewModel(); // as Init leaves it for a clinic with no pick lists
            vm.PickListItems = new ObservableCollection<ItemRecord> { new ItemRecord { SNOMEDConceptID = "56018004", IsSelected = true } };

            Assert.True(vm.SaveCommand.CanExecute(null));
            // Plain Save still works, but saving as POV is off.
            Assert.False(vm.SaveAsPOVCommand.CanExecute(null));
        }

        [Fact]
        public void PickListsAreEditedWithTheirManagersAndLookups()
        {
            Server.Context();
            // The ?? reply serves the lookup that starts after USER,DEMO, which is the second
            // page.
            Server.Replies("== BGOSNOPR GETMGRS\nUSER,DEMO^3\n== BGOUTL DICLKUP ?? USER,DEMO\n5^USER,THIRD\n== BGOUTL DICLKUP\n4^USER,ANOTHER\n3^USER,DEMO\n");
            var list = new PickListRecord { Record = { Str = "ASTHMA", SIEN = "6" } };
            var vm = new PickListEditViewModel(list);
            Assert.Equal("USER,DEMO", vm.Managers.Single().Str);
            PickListRecord answer = null;
            vm.CloseCallback = p => answer = p;
            vm.SaveCommand.Execute(null);
            Assert.Same(list, answer);

            // The manager lookup as GetInputView pages it: two rows a page, then the next page.
            var cache = new PagedDataHandler.Cache(new PagedDataHandler.StringIdDataRetriever(GetInputViewEventHandlers.ManagersDataHandler, false), 2);
            var lookup = new PagedDataHandler.PagedDataHandlerListView(cache, 2) { Items = new ObservableCollection<StringId>() };
            lookup.InitializeItems();
            lookup.LoadNextPage();
            Assert.Equal(new[] { "USER,ANOTHER", "USER,DEMO", "USER,THIRD" }, lookup.Items.Select(i => i.Str));
            Assert.Equal(new[] { "200^^^1^2^^I $$ACTPRV(Y)^^.01", "200^^USER,DEMO^1^2^^I $$ACTPRV(Y)^^.01" }, Server.Calls("BGOUTL DICLKUP"));
        }

        [Fact]
        public void ProfilingStrategiesTimeTheirCallsForEachPatient()
        {
            Server.Context();
            // Patients are paged the same way: the request that starts after ROE gets 44.
            Server.Replies("== BEHOPTPL LISTALL ?? ROE\n44^POE\n== BEHOPTPL LISTALL\n42^DOE\n43^ROE\n");

            // GetIDs(3) reads pages until it has three patients: 42 and 43, then 44.
            Assert.Equal(new[] { 42, 43, 44 }, PatientIterator.GetIDs(3));
            var profile = new Profile { Name = "Test1", Strategy = new StrategyStubs() };
            var progress = new List<string>();
            // Each patient is called twice in a row (42, 42, 43, 43), which gives four data
            // points. Progress is reported once per patient, with its index out of two.
            profile.Strategy.Execute(profile, 2, new[] { 42, 43 }, 1000, progress.Add);

            Assert.Equal(4, profile.DataPointCount);
            Assert.Equal(4, profile.CallsMade);
            Assert.All(profile.DataPoints, d => Assert.InRange(d.ExecutionMs, 1000, 1999)); // one call's latency a sample
            Assert.Equal(new[] { "Get problem stubs - Testing 42 (0 / 2)", "Get problem stubs - Testing 43 (1 / 2)" }, progress);
            Assert.Equal(new[] { "42", "42", "43", "43" }, Server.Calls("BGOPROB1 EDPROB"));
            // The strategy also sets BGO IPL EYE DX to 1 at user level, once.
            Assert.Equal(new[] { "BGO IPL EYE DX | 1 | USR" }, Server.Calls("CIAVMRPC SETPAR"));
            // The header ends with one column for each patient tested. Started is empty in the
            // row.
            Assert.Equal("Name,Strategy,Started,DataPointCount,Average,Median,Total,42,43", profile.GetCsvHeader());
            Assert.StartsWith("Test1,Get problem stubs,,4,", profile.GetCsvRowText());
        }

        [Fact]
        public void ProfilingTakesThePatientsThereAreWhenFewerThanAsked()
        {
            Server.Context();
            Server.Replies("== BEHOPTPL LISTALL ?? ROE\n44^POE\n== BEHOPTPL LISTALL ?? POE\n== BEHOPTPL LISTALL\n42^DOE\n43^ROE\n");

            // The page after POE is empty, so a request for five patients returns the three that
            // exist.
            Assert.Equal(new[] { 42, 43, 44 }, PatientIterator.GetIDs(5));
        }
    }
}
