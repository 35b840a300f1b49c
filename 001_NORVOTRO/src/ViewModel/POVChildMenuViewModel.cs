/*
 * Backs a per-cell context menu for one problem row, where CellName picks the kind of entry acted
 * on: goal note, care plan, visit instruction, OB note or provider free text. Each public ICommand
 * pairs an action with a Can* property that reads the selection held by the shared POVViewModel.
 * Most actions open a modal dialog whose CloseCallback makes the change through ProblemRepos.
 * After a successful repository call the code registers an RPCActionSnapShot with
 * POVVM.ChangeManager, edits the target ProblemViewModel's in-memory instruction lists, reloads
 * the problem and then invokes the caller's Action callback. CellName and the selection must be
 * set before any Target* getter first runs, because those getters cache their first non-null
 * result.
 */
using System;
using System.Linq;
using System.Windows.Input;
using BEHESigService;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.View;
using MSC.VC.Common;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// View model for one opened context menu; a single instance serves one cell, since the Target*
    /// caches are never reset once filled.
    /// </summary>
    public class POVChildMenuViewModel : BaseViewModel
    {
        /// <summary>
        /// povVM supplies the current selection, the e-signature list and the change manager; pvm
        /// is the problem row that add, replace and delete results are written back to and reloaded
        /// from.
        /// </summary>
        public POVChildMenuViewModel(POVViewModel povVM, ProblemViewModel pvm) 
        {
            POVVM = povVM;
            TargetProblemViewModel = pvm;
            // The _loginProvider field initializer runs before this constructor body, so the
            // record already exists here; it keeps the user's handle and name for the
            // logical-delete and fallback paths below.
            _loginProvider.IEN = Provider.Handle;
            _loginProvider.Name = Provider.Name;
        }

        /// <summary>
        /// Each read calls VCInit.VCPatient() again; nothing is cached, so every Patient.Handle
        /// read below goes back through VCInit.
        /// </summary>
        private CSS_Patient.ICSS_Patient Patient
        {
          get {return VCInit.VCPatient();}
        }

        /// <summary>
        /// A new NewEncounter is built on every access, so each Encounter.IEN, ProviderIEN or
        /// ProviderName read below works on a separate object.
        /// </summary>
        private NewEncounter Encounter
        {
          get {return new NewEncounter();}
        }

        /// <summary>
        /// Read on each access; its Handle fills _loginProvider in the constructor, and the replace
        /// paths use Provider.Handle and Provider.Name directly.
        /// </summary>
        private CSS_User.ICSS_User Provider
        {
          get {return VCInit.VCUser();}
        }

        /// <summary>
        /// Supplies HostDateTime, the timestamp for Event and EnteredDate on the instructions built
        /// below.
        /// </summary>
        private CIA_CSS.ICSS_Session Session
        {
         get{return VCInit.VCSession();}
        }

        /// <summary>
        /// Only used for FacilityID when a visit instruction or OB note is added.
        /// </summary>
        private CSS_Site.ICSS_Site Site
        {
          get {return VCInit.VCSite();}
        }

        /// <summary>
        /// Shared parent view model; every Can* check and the delete and replace paths read
        /// POVVM.SelectedProblemViewModel and its Selected* members.
        /// </summary>
        private POVViewModel POVVM { get; set; }
        /// <summary>
        /// Left and Top are copied onto every dialog this class opens, so the dialogs appear where
        /// the menu was.
        /// </summary>
        public Double Left { get; set; }
        public Double Top { get; set; }
        /// <summary>
        /// Expected values are "Goal", "CarePlan", "Visit", "OBNote" and "ProviderText"; any other
        /// value makes every Can* property except CanAdd return false.
        /// </summary>
        public String CellName { get; set; }

        /// <summary>
        /// The problem row changes are applied to; this can be a different object from
        /// POVVM.SelectedProblemViewModel, which is where the selected items are read from.
        /// </summary>
        private ProblemViewModel TargetProblemViewModel { get; set; }
        /// <summary>
        /// Lazily returns the selected goal note or care plan, picked by CellName, and keeps it in
        /// _targetPI.
        /// </summary>
        public PlanningInstruction TargetPI
        {
            get
            {
                // Only a null cache triggers a lookup, so after the first non-null result later
                // changes to the selection or to CellName are not seen.
                if (_targetPI == null)
                {
                    // For "Visit", "OBNote", "ProviderText" or any other name nothing is assigned
                    // and the getter returns null, unless a value was put in through the setter.
                    switch (CellName)
                    {
                        case "Goal":
                            if (POVVM.SelectedProblemViewModel != null)
                                _targetPI = POVVM.SelectedProblemViewModel.SelectedGoalNote;
                            break;
                        case "CarePlan":
                            if (POVVM.SelectedProblemViewModel != null)
                                _targetPI = POVVM.SelectedProblemViewModel.SelectedCarePlan;
                            break;
                    }
                }
                return _targetPI;
            }
            set
            {
                _targetPI = value;
            }

        }

        /// <summary>
        /// Lazily caches the selected visit instruction; it stays null unless CellName is "Visit"
        /// and a problem is selected when it is first read.
        /// </summary>
        private VisitInstruction TargetVI
        {
            get
            {
                if (_targetVI == null)
                {
                    if (CellName == "Visit" && POVVM.SelectedProblemViewModel != null)
                    {
                        _targetVI = POVVM.SelectedProblemViewModel.SelectedVisitInstruction;
                    }
                }
                return _targetVI;
            }
        }

        /// <summary>
        /// Same caching pattern as TargetVI, but it takes SelectedOBNote; OB notes share the
        /// VisitInstruction type.
        /// </summary>
        private VisitInstruction TargetOB
        {
            get
            {
                if (_targetOB == null)
                {
                    if (CellName == "OBNote" && POVVM.SelectedProblemViewModel != null)
                    {
                        _targetOB = POVVM.SelectedProblemViewModel.SelectedOBNote;
                    }
                }
                return _targetOB;
            }
        }

        /// <summary>
        /// Inactivation is allowed only for an item that is already signed: for example, a selected
        /// care plan with IsSigned true gives true, an unsigned one gives false.
        /// </summary>
        private bool CanInactivate
        {
            get
            {
                // The "Visit" and "OBNote" cases read SelectedProblemViewModel without a null
                // check, so a selected problem is a precondition for those cell names.
                switch (CellName)
                {
                    case "Visit":
                        if (POVVM.SelectedProblemViewModel.SelectedVisitInstruction == null)
                            return false;
                        return POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IsSigned;
                    case "OBNote":
                        if (POVVM.SelectedProblemViewModel.SelectedOBNote == null)
                            return false;
                        return POVVM.SelectedProblemViewModel.SelectedOBNote.IsSigned;
                    case "CarePlan":
                    // Goal and care plan go through the cached TargetPI rather than the live
                    // selection, so they test the item captured on first read.
                    case "Goal":
                        if (TargetPI == null)
                            return false;
                        return TargetPI.IsSigned;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Decides whether the delete commands are enabled; the visit and OB note cases call
        /// ProblemRepos.ProviderCanDelete, so evaluating this property makes a repository call.
        /// </summary>
        private bool CanDelete
        {
           get 
           {

               switch (CellName)
               {
                   case "ProviderText":
                       // A single space counts as empty: "" or " " gives false, while "x" or "  "
                       // (two spaces) gives true.
                       return string.IsNullOrEmpty(TargetProblemViewModel.POVProviderText) ? false : TargetProblemViewModel.POVProviderText != " ";
                   case "Visit":
                        // An IEN of -88888 is handled like no selection at all and disables
                        // delete.
                        if(POVVM.SelectedProblemViewModel.SelectedVisitInstruction == null || POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IEN == -88888L)
                            return false;

                        // The result is computed before the text and signature checks, so it is
                        // fetched even when an unsigned item returns true without using it.
                        bool canSign = ProblemRepos.ProviderCanDelete(InstructionType.VisitIns, POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IEN, Provider.Handle);

                        // An instruction with empty text is never deletable here, whatever its
                        // signature state.
                        if(!string.IsNullOrEmpty(POVVM.SelectedProblemViewModel.SelectedVisitInstruction.Texts.Value))
                        {
                            // Traced: text present and unsigned gives true; text present, signed
                            // and not locked gives whatever ProviderCanDelete returned; locked
                            // gives false.
                            if(POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IsUnSigned)
                            {
                                return true;
                            }
                            else
                            {
                                if(POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IsLocked)
                                { 
                                    //Will not handle locked instructions
                                    return false;
                                }
                                else
                                {                               
                                    return canSign;
                                }
                            }
                        }
                        else
                            return false;

                   // Same rules as the "Visit" case, with InstructionType.OBNote passed to
                   // ProviderCanDelete.
                   case "OBNote":

                        if(POVVM.SelectedProblemViewModel.SelectedOBNote == null || POVVM.SelectedProblemViewModel.SelectedOBNote.IEN == -88888L)
                            return false;
                        
                        bool deleteable = ProblemRepos.ProviderCanDelete(InstructionType.OBNote, POVVM.SelectedProblemViewModel.SelectedOBNote.IEN, Provider.Handle);

                        if(!string.IsNullOrEmpty(POVVM.SelectedProblemViewModel.SelectedOBNote.Texts.Value))
                        {
                            if(POVVM.SelectedProblemViewModel.SelectedOBNote.IsUnSigned)
                            {
                                return true;
                            }
                            else
                            {
                                if(POVVM.SelectedProblemViewModel.SelectedOBNote.IsLocked)
                                { 
                                    //Will not handle locked instructions
                                    return false;
                                }
                                else
                                {                               
                                    return deleteable;
                                }
                            }
                        }
                        else
                            return false;

                   // Goal notes use -99999 as the excluded IEN and, unlike visit items, have no
                   // empty-text or lock check.
                   case "Goal":

                       if (POVVM.SelectedProblemViewModel.SelectedGoalNote == null || POVVM.SelectedProblemViewModel.SelectedGoalNote.IEN == -99999L )
                           return false;

                        var canSignGN = ProblemRepos.ProviderCanDelete(InstructionType.GoalNote, POVVM.SelectedProblemViewModel.SelectedGoalNote.IEN, Provider.Handle);

                        // Unsigned goal notes are always deletable; signed ones defer to the
                        // ProviderCanDelete result for the current user handle.
                        if(POVVM.SelectedProblemViewModel.SelectedGoalNote.IsUnSigned)
                        {
                            return true;
                        }
                        else
                        {
                            return canSignGN;
                        }

                   // Mirrors the goal case for the selected care plan with
                   // InstructionType.CarePlan.
                   case "CarePlan":

                       if (POVVM.SelectedProblemViewModel.SelectedCarePlan == null || POVVM.SelectedProblemViewModel.SelectedCarePlan.IEN == -99999L )
                           return false;

                        var canSignCP = ProblemRepos.ProviderCanDelete(InstructionType.CarePlan, POVVM.SelectedProblemViewModel.SelectedCarePlan.IEN, Provider.Handle);

                        if(POVVM.SelectedProblemViewModel.SelectedCarePlan.IsUnSigned)
                        {
                           return true;
                        }
                        else
                        {
                           return canSignCP;
                        }                       
               }
               // Reached only for a CellName no case handles.
               return false;
           }        
        }

        /// <summary>
        /// Clears the provider free text; the command parameter is cast to Action and passed on as
        /// the callback.
        /// </summary>
        public ICommand DeleteProviderTextCommand
        {
            get
            {
                return GetCommand("DeleteProviderTextCommand", cp =>
                {
                    // A parameter that is not an Action gives null here, and DeletePOVProviderText
                    // calls the callback without a null check, so callers must pass an Action.
                    var callback = cp as Action;
                    // Marks the problem IEN as changed in the shared update dictionary before the
                    // text is cleared.
                    MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                    DeletePOVProviderText(callback);

                }, cp => CanDelete);
            }
        }

        /// <summary>
        /// Enables the replace window; visit items and OB notes can be replaced only while
        /// unsigned, while goal notes and care plans need only a selection.
        /// </summary>
        public bool CanReplace
        {
            get
            {
                switch ( CellName )
                 {                   
                   // Same empty test as in CanDelete: "" and " " both count as no text to replace.
                   case "ProviderText":
                       if(string.IsNullOrEmpty(TargetProblemViewModel.POVProviderText))
                           return false;
                       return TargetProblemViewModel.POVProviderText != " ";

                    case "Visit":
                        if (POVVM.SelectedProblemViewModel.SelectedVisitInstruction == null)
                            return false;
                        return !(POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IsSigned);

                    case "OBNote":
                        if (POVVM.SelectedProblemViewModel.SelectedOBNote == null)
                            return false;
                        return !(POVVM.SelectedProblemViewModel.SelectedOBNote.IsSigned);

                    // Signature state is not checked for care plans or goal notes, so a signed one
                    // still enables replace.
                    case "CarePlan":
                        return POVVM.SelectedProblemViewModel.SelectedCarePlan == null ? false : true;

                    case "Goal":
                        return POVVM.SelectedProblemViewModel.SelectedGoalNote == null ? false : true; 
                 }
                return false;
            }
        }

        /// <summary>
        /// Opens the replace dialog for the current cell; the parameter, cast to Action, is run
        /// after a successful replace.
        /// </summary>
        public ICommand ExecuteShowReplaceWindowCommand
        {
            get
            {
                return GetCommand("ExecuteShowReplaceWindowCommand", c =>
                    {
                        var callback = c as Action;
                        ExecuteShowReplaceWindow(callback);
                        
                    }, _ => CanReplace);
            }
        }

        /// <summary>
        /// Runs inactivation behind CanInactivate; the IEN is appended to the update dictionary
        /// before the confirmation dialog opens, so it is added even if the user cancels.
        /// </summary>
        public ICommand ExecuteInactivateCommand
        {
            get
            {
                return GetCommand("ExecuteInactivateCommand", cp =>
                {
                    MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                    var callback = cp as Action;
                    ExecuteInactivate(callback);
                }, cp => CanInactivate);
            }
        }

        /// <summary>
        /// Every non-provider-text cell can always add; provider text can be added only while it is
        /// empty or the single-space placeholder.
        /// </summary>
        private bool CanAdd
        {
            get 
            {
                // Example: CellName "Goal" returns true at once without reading
                // TargetProblemViewModel.
                if(CellName != "ProviderText") return true;

                return string.IsNullOrEmpty(TargetProblemViewModel.POVProviderText) || TargetProblemViewModel.POVProviderText == " ";                
            }
        }

        /// <summary>
        /// Opens the add dialog for the current cell; the cast callback runs only after the text is
        /// stored.
        /// </summary>
        public ICommand ExecuteOpenAddWindowCommand
        {
            get
            {
                return GetCommand("ExecuteOpenAddWindowCommand", c =>
                    {
                        var callback = c as Action;
                        ExecuteOpenAddWindow(callback);
                        
                    }, _ => CanAdd);
            }
        }

        /// <summary>
        /// Delete shares CanDelete with DeleteProviderTextCommand; this one opens the delete dialog
        /// for the four instruction kinds.
        /// </summary>
        public ICommand ExecuteDeleteCommand
        {
            get
            {
                return GetCommand("ExecuteDeleteCommand", cp =>
                {
                    MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                    var callback = cp as Action;
                    ExecuteDelete(callback);

                }, cp => CanDelete);
            }
        }


        /// <summary>
        /// Signing is offered only for unsigned items with a usable IEN; visit items and OB notes
        /// also need non-empty text.
        /// </summary>
        bool CanSign
        {
            get 
            {
                switch (CellName)
                {
                    case "Visit":
                        if (POVVM.SelectedProblemViewModel.SelectedVisitInstruction == null)
                            return false;
                        // Example: a visit instruction with IEN 12, text "Rest" and IsUnSigned
                        // true gives true; IEN -88888 or empty text gives false.
                        return(POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IEN != -88888L 
                                && !string.IsNullOrEmpty(POVVM.SelectedProblemViewModel.SelectedVisitInstruction.Texts.Value) 
                                && POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IsUnSigned);

                    case "OBNote":
                        if (POVVM.SelectedProblemViewModel.SelectedOBNote == null)
                            return false;
                        return(POVVM.SelectedProblemViewModel.SelectedOBNote.IEN != -88888L 
                                && !string.IsNullOrEmpty(POVVM.SelectedProblemViewModel.SelectedOBNote.Texts.Value) 
                                && POVVM.SelectedProblemViewModel.SelectedOBNote.IsUnSigned);

                    case "Goal":
                        if (POVVM.SelectedProblemViewModel.SelectedGoalNote == null)
                            return false;
                        // Goal notes and care plans skip the text check and only exclude IEN
                        // -99999.
                        return(POVVM.SelectedProblemViewModel.SelectedGoalNote.IEN != -99999L
                                    && POVVM.SelectedProblemViewModel.SelectedGoalNote.IsUnSigned);

                    case "CarePlan":
                        if (POVVM.SelectedProblemViewModel.SelectedCarePlan == null)
                            return false;
                        return(POVVM.SelectedProblemViewModel.SelectedCarePlan.IEN != -99999L
                                    && POVVM.SelectedProblemViewModel.SelectedCarePlan.IsUnSigned);
                }
                return false;
            }
        }

        /// <summary>
        /// Queues the selected item for e-signature review, then runs the callback if one was given
        /// and repopulates the problem's display data.
        /// </summary>
        public ICommand ExecuteSignCommand
        {
            get
            {
                return GetCommand("ExecuteSignCommand", cp =>
                {
                    // ExecuteSign runs before the callback, so the callback sees the signature
                    // list after review.
                    ExecuteSign();
                    var callback = cp as Action;

                    // Unlike the other commands, a missing callback is tolerated here.
                    if (callback != null)
                    {
                        callback();
                    }
                    // Runs whether or not the review kept the item.
                    TargetProblemViewModel.RePopulateCVGs();
                    
                }, cp => CanSign);
            }
        }

        /// <summary>
        /// Adds the target item to POVVM.ESig, asks ReviewItems to review it, and removes the entry
        /// again when ReviewItems returns false.
        /// </summary>
        void ExecuteSign()
        {
            switch(CellName)
            {
                case "Visit":
                    {
                        // A null TargetVI leaves the method at once, so no review happens.
                        if(TargetVI == null)
                            return;

                        // The ESig key is the problem IEN, "|", then the item IEN: problem 42 and
                        // instruction 7 give "42|7". The item is added only if it belongs to the
                        // current encounter and that key is not already listed.
                        if(TargetVI.IEN != -88888L
                           && TargetVI.IsUnSigned
                           && TargetVI.VisitIEN == Encounter.IEN
                           && !POVVM.ESig.Exist((int)ESigItemTypeId.Instruction, TargetProblemViewModel.Problem.IEN + "|" + TargetVI.IEN ) )
                        {
                            // The text shown in the signature list is passed through MaxStr(80);
                            // the state starts as TxSignState.Unknown.
                            POVVM.ESig.Add((int)ESigItemTypeId.Instruction, 
                                TargetProblemViewModel.Problem.IEN + "|" + TargetVI.IEN, 
                                TargetVI.Texts.Value.MaxStr(80),
                                "Visit Instruction", 
                                TxSignState.Unknown);
                        } 

                        // Review runs even when the add above was skipped, for example for an item
                        // from another visit or one already in the list.
                        if(POVVM.ESig.ReviewItems((int)ESigItemTypeId.Instruction, TargetProblemViewModel.Problem.IEN + "|" + TargetVI.IEN))
                        {

                        }
                        else
                        {
                            // A false review result takes the key back out of the signature list.
                            POVVM.ESig.Remove((int)ESigItemTypeId.Instruction, TargetProblemViewModel.Problem.IEN + "|" + TargetVI.IEN );
                        }               
                    } break;
                case "OBNote":
                    {
                        if (TargetOB == null)
                            return;

                        // Same flow as the visit case, keyed under ESigItemTypeId.OBNote and
                        // likewise restricted to the current encounter.
                        if(TargetOB.IEN != -88888L
                           && TargetOB.IsUnSigned
                           && TargetOB.VisitIEN == Encounter.IEN
                           && !POVVM.ESig.Exist((int)ESigItemTypeId.OBNote, TargetProblemViewModel.Problem.IEN + "|" + TargetOB.IEN ) )
                        {
                            POVVM.ESig.Add((int)ESigItemTypeId.OBNote, 
                                TargetProblemViewModel.Problem.IEN + "|" + TargetOB.IEN, 
                                TargetOB.Texts.Value.MaxStr(80),
                                "OB Note", 
                                TxSignState.Unknown);
                        } 

                        if(POVVM.ESig.ReviewItems((int)ESigItemTypeId.OBNote, TargetProblemViewModel.Problem.IEN + "|" + TargetOB.IEN))
                        {

                        }
                        else
                        {
                            POVVM.ESig.Remove((int)ESigItemTypeId.OBNote, TargetProblemViewModel.Problem.IEN + "|" + TargetOB.IEN );
                        }
                    }break;
                case "Goal":
                    {
                        if (TargetPI == null)
                            return;

                        // Goal notes have no encounter check, so a goal note from any visit can be
                        // queued.
                        if(TargetPI.IEN != -99999L
                           && TargetPI.IsUnSigned
                           && !POVVM.ESig.Exist((int)ESigItemTypeId.GoalNote, TargetProblemViewModel.Problem.IEN + "|" + TargetPI.IEN ) )
                        {
                            POVVM.ESig.Add((int)ESigItemTypeId.GoalNote, 
                                TargetProblemViewModel.Problem.IEN + "|" + TargetPI.IEN, 
                                TargetPI.Texts.Value.MaxStr(80),
                                "Goal Note", 
                                TxSignState.Unknown);
                        }

                        // Same review-then-remove rule as the visit case.
                        if(POVVM.ESig.ReviewItems((int)ESigItemTypeId.GoalNote, TargetProblemViewModel.Problem.IEN + "|" + TargetPI.IEN))
                        {

                        }
                        else
                        {
                            POVVM.ESig.Remove((int)ESigItemTypeId.GoalNote, TargetProblemViewModel.Problem.IEN + "|" + TargetPI.IEN );
                        }    
                        
                    }break;

                case "CarePlan":
                    {
                        if (TargetPI == null)
                            return;

                        // Care plans follow the goal-note rules under ESigItemTypeId.CarePlan.
                        if(TargetPI.IEN != -99999L
                           && TargetPI.IsUnSigned
                           && !POVVM.ESig.Exist((int)ESigItemTypeId.CarePlan, TargetProblemViewModel.Problem.IEN + "|" + TargetPI.IEN))
                        {
                            POVVM.ESig.Add((int)ESigItemTypeId.CarePlan, 
                                TargetProblemViewModel.Problem.IEN + "|" + TargetPI.IEN, 
                                TargetPI.Texts.Value.MaxStr(80),
                                "Care Plan Instruction", 
                                TxSignState.Unknown);

                        }

                        // As above, the entry is removed when ReviewItems returns false.
                        if(POVVM.ESig.ReviewItems((int)ESigItemTypeId.CarePlan, TargetProblemViewModel.Problem.IEN + "|" + TargetPI.IEN))
                        {
                            
                        }
                        else
                        {
                            POVVM.ESig.Remove((int)ESigItemTypeId.CarePlan, TargetProblemViewModel.Problem.IEN + "|" + TargetPI.IEN);
                        }

                    }break;
            }
        }
        /// <summary>
        /// Clears the provider free text in memory by assigning an empty string; no ProblemRepos
        /// call is made here.
        /// </summary>
        private void DeletePOVProviderText(Action callback)
        {
            MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
            // Afterwards CanAdd becomes true and CanDelete and CanReplace become false for this
            // cell.
            TargetProblemViewModel.POVProviderText = "";

            // Throws if callback is null, so DeleteProviderTextCommand must receive an Action.
            callback();


        }

        /// <summary>
        /// Asks for confirmation and a comment, then inactivates the cached goal note or care plan.
        /// </summary>
        private void ExecuteInactivate(Action callback)
        {
            // Only planning instructions are handled; with no TargetPI, for example on a visit
            // cell, nothing happens.
            if (TargetPI == null)
                return;

            // Any CellName other than "Goal" gets the care plan wording.
            var vm = new ConfirmDialogViewModel();
            
            if (CellName == "Goal")
            {
                vm.Title = "Inactivate Goal Note?";
                 vm.ItemDesc = TargetPI.Texts.Value;
                vm.GetComment = true;
            }
            else
            {
                vm.Title = "Inactivate Care Plan?";
                 vm.ItemDesc = TargetPI.Texts.Value;
                vm.GetComment = true;
            }

            // The message is the same for both kinds; the title and item text differ.
            vm.Message = "Are you sure that you wish to Inactivate ?";
            
            var dlg = new ConfirmDialogView { Context = vm };
            // The dialog closes first; inactivation runs only when the callback receives true, and
            // vm.Comment is read after close.
            vm.CloseCallback = cd =>
            {
                dlg.Close();
                if (cd)
                {
                    InactivatePlanningInstruction(vm.Comment, callback);
                }
            };
            
            // ShowDialog blocks until the dialog is closed, so the CloseCallback has run by the
            // time this method returns.
            dlg.ShowDialog();
        }

        /// <summary>
        /// Builds a delete dialog for the selected item; when the item is signed, LogicalDelete
        /// starts as true, and the dialog's result decides logical or direct deletion.
        /// </summary>
        private void ExecuteDelete(Action callback)
        {
            var vm = new CarePlanDeleteViewModel();
            switch (CellName)
            {
                case "Goal":
                    // With no selected goal note the method returns before any dialog is built.
                    if (POVVM.SelectedProblemViewModel.SelectedGoalNote == null)
                        return;

                    // The signature test uses the cached TargetPI while the text comes from the
                    // live selection; both are normally the same object.
                    vm.LogicalDelete = TargetPI.IsSigned;
                    vm.ItemText = POVVM.SelectedProblemViewModel.SelectedGoalNote.Texts.ToString();
                    vm.Title = "Delete Goal Note";
                    break;
                    
                case "CarePlan":
                    if (POVVM.SelectedProblemViewModel.SelectedCarePlan == null)
                        return;


                    vm.LogicalDelete = TargetPI.IsSigned;
                    vm.ItemText = POVVM.SelectedProblemViewModel.SelectedCarePlan.Texts.ToString();
                    vm.Title = "Delete Care Plan";
                    break;

                case "Visit":
                    if (POVVM.SelectedProblemViewModel.SelectedVisitInstruction == null)
                        return;

                    // TargetVI is read here; with CellName "Visit" it is filled from
                    // SelectedVisitInstruction, which was just checked.
                    vm.LogicalDelete = TargetVI.IsSigned;

                    vm.ItemText = POVVM.SelectedProblemViewModel.SelectedVisitInstruction.Texts.ToString();
                    vm.Title = "Delete Visit Instruction";
                    break;

                case "OBNote":
                    if (POVVM.SelectedProblemViewModel.SelectedOBNote == null)
                        return;

                    vm.LogicalDelete = TargetOB.IsSigned;
                    vm.ItemText = POVVM.SelectedProblemViewModel.SelectedOBNote.Texts.ToString();
                    vm.Title = "Delete OB Note";
                    break;
            }
            
            // For any other CellName no case matches, and the dialog opens with only this query
            // text set.
            vm.QueryText = "Delete entry?";

            var dlg = new CarePlanDeleteView() { Context = vm };
            // pr is only tested for null; a null result cancels. The LogicalDelete, DeleteType and
            // OtherReason values are read from vm after the user closes the dialog.
            vm.CloseCallback = pr =>
            {
                dlg.Close();
                if (pr == null) return;
                switch (CellName)
                {
                    case "Goal":
                    case "CarePlan":
                        // Goal notes and care plans share one path, with CellName later choosing
                        // the instruction type and lists.
                        DeleteCarePlan(vm.LogicalDelete, vm.DeleteType, vm.OtherReason, callback);
                        break;
                    case "Visit":
                        DeleteVisitInstruction(vm.LogicalDelete, vm.OtherReason, callback);
                        break;

                    case "OBNote":
                        DeleteOBNote(vm.LogicalDelete, vm.OtherReason, callback);
                        break;
                }
            };

            dlg.ShowDialog();
        }

        /// <summary>
        /// Sets status "I" on the target planning instruction with the user's comment, records the
        /// change for rollback, and reloads the problem.
        /// </summary>
        void InactivatePlanningInstruction(String comment, Action callback)
        {
            // Anything not "Goal" is recorded as a care planning instruction.
            var description = CellName == "Goal" ? "Inactivated a goal note." : "Inactivated a care planning instruction.";
            InstructionType instType = CellName == "Goal" ? InstructionType.GoalNote : InstructionType.CarePlan;

            // Fields are written on the selected object itself before the repository call, so they
            // stay changed even if the call fails.
            TargetPI.IType = instType;

            TargetPI.ProviderIEN = Encounter.ProviderIEN;
            TargetPI.PatientIEN = Patient.Handle;
            TargetPI.Event = Session.HostDateTime;


            OperationResult result = ProblemRepos.ChangeCarePlanStatus(TargetPI, "I", comment);

            // A null StatusOk is treated as failure, so nothing is recorded, reloaded or called
            // back.
            if (result.StatusOk == null || !result.StatusOk.Value) return;

            // This is the same object as TargetPI, not a copy, so scrubbing the text also changes
            // the selected instruction, and the rollback message below shows the scrubbed text.
            PlanningInstruction oldTargetPI = TargetPI;
            //scrub the new line from texts.value
            oldTargetPI.Texts.Value = TargetPI.Texts.Value.Replace("\r\n", " ").Trim();

           // result.Code is passed through to the snapshot; OldIEN keeps the inactivated
           // instruction's IEN for rollback.
           var actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, oldTargetPI,
            RPCAction.Inactivate, description,
            "Rolling back will reactivate the following Instruction--> " + TargetPI.Texts.Value,
            IPLType.PlanningInstruction, IPLType.InstructionText, instType, "",  result.Code)
                {OldIEN = oldTargetPI.IEN};
            POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);
            
            // LoadProblem replaces the Problem object; RePopulateCVGs must follow so the display
            // matches the reloaded problem.
            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);
            //Reload with new values
            TargetProblemViewModel.RePopulateCVGs();
            
            // The callback runs before RefreshProblems, unlike the add and replace paths, where
            // RefreshProblems comes first.
            callback();
            TargetProblemViewModel.MVM.RefreshProblems();
        }

        /// <summary>
        /// A logical delete (signed item) marks it entered in error; otherwise the instruction is
        /// removed outright.
        /// </summary>
        private void DeleteCarePlan(bool logicalDelete, string deleteType, string otherReason, Action callback)
        {
            if (logicalDelete)
            {
                LogicalDeleteCarePlan(deleteType, otherReason, callback);
                return;
            }
            DirectUnsignedDeletePlanningInstruction(callback);
        }

        /// <summary>
        /// Marks the goal note or care plan entered in error with the chosen type and reason,
        /// records a LogicalDelete snapshot, then drops it from both in-memory lists.
        /// </summary>
        private void LogicalDeleteCarePlan(string deleteType, string otherReason, Action callback)
        {
            // Passing the cached TargetPI means the item captured when the menu was first read is
            // the one marked.
            OperationResult result = ProblemRepos.SetCarePlanEnteredInError(TargetPI, deleteType, otherReason);

            // On failure or a null status, nothing is recorded and the lists are unchanged.
            if (result.StatusOk == null || !result.StatusOk.Value) return;

            string description = CellName == "Goal" ? "Deleted a goal note." : "Deleted a care planning instruction.";
            InstructionType instType = CellName == "Goal" ? InstructionType.GoalNote : InstructionType.CarePlan;

            // The clone becomes the snapshot's item, stamped with the login provider and current
            // host time.
            var pi = TargetPI.Clone();

            // ProviderIEN here comes from _loginProvider, not from the encounter.
            pi.IType = instType; pi.ProviderIEN = _loginProvider.IEN; pi.PatientIEN = Patient.Handle; pi.Event = Session.HostDateTime;
            pi.SignedDate = TargetPI.SignedDate;
            //scrub out all the new lines
            pi.Texts.Value = TargetPI.Texts.Value.Replace("\r\n", " ").Trim();

            // OldPlanningInstruction refers to TargetPI itself, so the assignments below change
            // the selected instruction object directly.
            var actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, pi,
        RPCAction.LogicalDelete, description,
        "Rolling back will restore the previous Instruction--> " + TargetPI.Texts.Value,
        IPLType.PlanningInstruction, IPLType.InstructionText, instType, "", 0L) { OldIEN = TargetPI.IEN, OldPlanningInstruction = TargetPI };
             

        // Rewrites the old instruction's identity fields: EnteredDate is today's host date with
        // the time dropped, while Event keeps the full host time.
        actionSnapShot.OldPlanningInstruction.ProblemIEN = TargetProblemViewModel.Problem.IEN;
        actionSnapShot.OldPlanningInstruction.PatientIEN = Patient.Handle;
        actionSnapShot.OldPlanningInstruction.ProviderIEN = TargetPI.ProviderIEN;
        actionSnapShot.OldPlanningInstruction.EnteredDate = Session.HostDateTime.Date;
        actionSnapShot.OldPlanningInstruction.EnteredByIEN = TargetPI.ProviderIEN;
        actionSnapShot.OldPlanningInstruction.Author = TargetPI.Author;
        actionSnapShot.OldPlanningInstruction.IType = instType;
        actionSnapShot.OldPlanningInstruction.Event = Session.HostDateTime;
            
        // Registered before the in-memory lists are edited.
        POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);
            //remove the instruction from problem 
            if (CellName == "Goal")
            {
                // Removes the first entry whose IEN matches from the login provider's latest goal
                // notes; absent entries are skipped.
                var toDeleteGoalNote =
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(
                        g => g.IEN == TargetPI.IEN);
                if (toDeleteGoalNote != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Remove(toDeleteGoalNote);

                // Removes the same IEN from the provider panel's goal-note list.
                var toDeleteProviderGoalNote =
                TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.FirstOrDefault(
                    g => g.IEN ==
                         TargetPI.IEN);
                // When the panel list is now empty but the login provider still has goal notes,
                // the first remaining one is shown in its place.
                if (toDeleteProviderGoalNote != null)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Remove(toDeleteProviderGoalNote);

                //if we deleted the only one that provider had for the latest visit, refresh the list for that provider
                if (TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Count == 0 && TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Count != 0)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Add(TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes[0]);
            }
            else
            {
                // Care-plan branch: same removal from both lists and the same refill of an emptied
                // panel list.
                var toDeleteCarePlan =
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(
                        c => c.IEN == TargetPI.IEN);
                if (toDeleteCarePlan != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Remove(toDeleteCarePlan);

                var toDeleteProviderCarePlan =
            TargetProblemViewModel.ProviderInfo.InUnitCarePlans.FirstOrDefault(
                c => c.IEN ==
                     TargetPI.IEN);
                if (toDeleteProviderCarePlan != null)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Remove(toDeleteProviderCarePlan);

                //if we deleted the only one that provider had for the latest visit, refresh the list for that provider
                if (TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Count == 0 && TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Count != 0)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Add(TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans[0]);
            }
            // The reload happens after the list edits, so LoadProblem works from the trimmed
            // lists.
            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);
            //Reload with new values
            TargetProblemViewModel.RePopulateCVGs();
            // No RefreshProblems call follows on this path.
            callback();
        }

        /// <summary>
        /// Opens the replace dialog matching CellName. Provider text is changed in memory only; the
        /// other kinds go through the Replace* methods, and those methods' success result gates the
        /// callback.
        /// </summary>
        private void ExecuteShowReplaceWindow(Action callback)
        {
            switch ( CellName )
            {
                case "ProviderText":
                {
                    // OldText and NewText both start as the current text, so the user edits the
                    // existing value.
                    var pvm = new ReplaceProviderTextViewModel
                        {
                            Title = "Replace Provider Text",
                            OldText = TargetProblemViewModel.POVProviderText,
                            NewText = TargetProblemViewModel.POVProviderText,
                        };
                    var dlg = new ReplaceProviderTextView { DataContext = pvm, Left = Left, Top = Top };
                    pvm.CloseCallback = newText =>
                        {
                            dlg.Close();
                            // A null newText means cancel; an empty string is still accepted and
                            // stored.
                            if (newText != null)
                            {
                                TargetProblemViewModel.POVProviderText = newText;
                                MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                                // The problem is reloaded and the list refreshed before the
                                // callback runs.
                                TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);
                                TargetProblemViewModel.MVM.RefreshProblems();
                                callback();
                            }
                        };
                    dlg.ShowDialog();
                } break;
                case "Visit":
                {
                    // The DTO wraps the selected visit instruction; ReplacingText is filled in
                    // once the user confirms.
                    var vm = new VisitInstructionDTO
                        {
                            VisitInstruction = POVVM.SelectedProblemViewModel.SelectedVisitInstruction
                        };

                    // ShowTemplate is true here since CellName is "Visit" in this branch.
                    var avm = new ReplaceInstructionViewModel
                        {
                            Title = "Replace a Visit Instruction",
                            ShowTemplate = CellName != "ProviderText",
                            CellName = CellName,
                            NewText = vm.VisitInstruction.Texts.Value,
                            OldText = vm.VisitInstruction.Texts.Value,
                            EnteredDate = vm.VisitInstruction.EnteredDate 
                        };
                    var dlg = new ReplaceInstructionView { DataContext = avm, Left = Left, Top = Top };
                    avm.CloseCallback = newText =>
                    {
                        dlg.Close();
                        if (newText != null)
                        {
                            // Windows line breaks become spaces and the ends are trimmed:
                            // "Rest\r\nat home " becomes "Rest at home".
                            newText = newText.Replace("\r\n", " ").Trim();
                            vm.ReplacingText = newText;
                            MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                            // The callback runs only when ReplaceVisitInstruction returns true; it
                            // is also handed to the snapshot.
                            if (ReplaceVisitInstruction(newText, vm.VisitInstruction, callback))
                            {
                                callback();
                            }
                        }
                    };
                    dlg.ShowDialog();
                }break;
                // Same flow as "Visit" with the selected OB note and ReplaceOBNote.
                case "OBNote":
                {
                    var vm = new VisitInstructionDTO
                        {
                            VisitInstruction = POVVM.SelectedProblemViewModel.SelectedOBNote
                        };

                    var avm = new ReplaceInstructionViewModel
                        {
                            Title = "Replace a OB Note",
                            ShowTemplate = CellName != "ProviderText",
                            CellName = CellName,
                            NewText = vm.VisitInstruction.Texts.Value,
                            OldText = vm.VisitInstruction.Texts.Value,
                            EnteredDate = vm.VisitInstruction.EnteredDate
                        };
                    var dlg = new ReplaceInstructionView { DataContext = avm, Left = Left, Top = Top };
                    avm.CloseCallback = newText =>
                    {
                        dlg.Close();
                        if (newText != null)
                        {
                            newText = newText.Replace("\r\n", " ").Trim();
                            vm.ReplacingText = newText;
                            MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                            if (ReplaceOBNote(newText, vm.VisitInstruction, callback))
                            {
                                callback();
                            }
                        }
                    };
                    dlg.ShowDialog();
                }break;
                // Every other CellName lands here; a name other than "Goal" picks the selected
                // care plan.
                default: // "Goal" or "Care Plan
                {

                    var vm = new PlanningInstructionDTO
                        {
                            PlanningInstruction = CellName == "Goal" ? POVVM.SelectedProblemViewModel.SelectedGoalNote : POVVM.SelectedProblemViewModel.SelectedCarePlan
                        };

                    // RecStatus is passed only for planning instructions.
                    var avm = new ReplaceInstructionViewModel
                        {
                            Title = CellName == "Goal" ? "Replace a Goal Note" : "Replace a Care Planning Instruction",
                            ShowTemplate = CellName != "ProviderText",
                            CellName = CellName,
                            NewText = vm.PlanningInstruction.Texts.Value,
                            OldText = vm.PlanningInstruction.Texts.Value,
                            RecStatus = vm.PlanningInstruction.RecStatus,
                            EnteredDate = vm.PlanningInstruction.EnteredDate 
                        };
                    var dlg = new ReplaceInstructionView { DataContext = avm, Left = Left, Top = Top };
                    avm.CloseCallback = newText =>
                    {
                        dlg.Close();
                        if (newText != null)
                        {
                            // Same line-break scrubbing as the visit branch before the text is
                            // stored.
                            newText = newText.Replace("\r\n", " ").Trim();
                            vm.ReplacingText = newText;
                            MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                            // ReplacePlanningInstruction decides whether the callback runs.
                            if (ReplacePlanningInstruction(newText, vm.PlanningInstruction, callback))
                            {
                                callback();
                            }
                        }
                    };
                    dlg.ShowDialog();
                }break;
             }
        }

        /// <summary>
        /// Opens the add dialog. Provider text is stored directly on the problem row; other kinds
        /// go through the Add* method chosen by CellName.
        /// </summary>
        private void ExecuteOpenAddWindow(Action callback)
        {
            if (CellName == "ProviderText")
            {
                var pvm = new AddProviderTextViewModel();
                var dlg = new AddProviderTextView { DataContext = pvm, Left = Left, Top = Top };
                pvm.CloseCallback = providerText =>
                    {
                        dlg.Close();
                        // Null means the dialog was cancelled; nothing changes.
                        if (providerText != null)
                        {
                            TargetProblemViewModel.POVProviderText = providerText;
                            MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);
                            TargetProblemViewModel.MVM.RefreshProblems();
                            callback();
                            // After the provider text is saved and the callback has run, the main
                            // view model prepares the signature.
                            POVVM.MVM.PrepareSignature();
                            
                        }
                    };
                dlg.ShowDialog();
            }
            else
            {
                // GetTitle maps CellName to the dialog title.
                var vm = new AddInstructionViewModel { Title = GetTitle(), CellName = CellName };
                var dlg = new AddInstructionView { DataContext = vm, Left = Left, Top = Top };
                vm.CloseCallback = instructionText =>
                    {
                        dlg.Close();
                        // Like the other dialogs, a null text means cancel.
                        if (instructionText != null)
                        {
                            MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                            // A CellName other than the four instruction kinds matches no case, so
                            // the text is dropped after the update dictionary has been touched.
                            switch (CellName)
                            {
                                case "CarePlan":
                                case "Goal":
                                    AddPlanningInstruction(instructionText, callback);
                                    break;
                                
                                case "Visit":
                                    AddVisitInstruction(instructionText, callback); 
                                    break;

                                case "OBNote":
                                    AddOBNote(instructionText, callback); 
                                    break;
                            }
                        }
                    };

                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Maps CellName to a display title; an unknown name gives an empty string.
        /// </summary>
        private string GetTitle()
        {
            switch (CellName)
            {
                case "Goal": return "Goal Note";
                case "Visit": return "Visit Instruction";
                case "CarePlan": return "Care Plan";
                case "ProviderText": return "Provider Text";
                case "OBNote": return "OB Note";
            }
            return "";
        }

        /// <summary>
        /// Sends replacement text for a visit instruction under the old IEN and records a Replace
        /// snapshot. The new entry then goes at the head of the login provider's list, and the old
        /// one leaves both lists. Returns false only on an explicit failure.
        /// </summary>
        bool ReplaceVisitInstruction(string replacingText, VisitInstruction oldPI, Action callback)
        {
            var text = replacingText;

            // The new object reuses the old IEN and VisitIEN; the repository's result code becomes
            // its IEN below.
            var pi = new VisitInstruction
                {
                    IEN = oldPI.IEN,
                    ProblemIEN = TargetProblemViewModel.Problem.IEN,
                    PatientIEN = Patient.Handle,
                    VisitIEN = oldPI.VisitIEN,
                    Texts = { Value = text }
                };


            OperationResult result = ProblemRepos.ReplaceVisitInstruction(pi);

            // The IEN is overwritten with result.Code before the status is checked.
            pi.IEN = result.Code;

            // Only StatusOk equal to false stops here; a null status carries on as success, unlike
            // the add paths.
            if (result.StatusOk != null && !result.StatusOk.Value)
            {
                return false;
            }
            //maybe add it to change DB
            RPCActionSnapShot actionSnapShot;
            // NewIEN equals result.Code, and OldIEN keeps the replaced IEN for rollback.
            actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, pi,
                                                               
                                                               RPCAction.Replace,
                                                               "Replaced a visit instruction.",
                                                               "Rolling back will recover the previous Instruction--> " + oldPI.Texts.Value,
                                                               IPLType.VisitInstruction,
                                                               IPLType.InstructionText,
                                                               InstructionType.VisitIns, pi.Texts.Value, result.Code) { OldIEN = oldPI.IEN, NewIEN = pi.IEN };
            // OldVisitInstruction is the selected instruction object itself, so these assignments
            // change it directly.
            actionSnapShot.OldVisitInstruction = oldPI;
            actionSnapShot.OldVisitInstruction.ProblemIEN = TargetProblemViewModel.Problem.IEN;
            actionSnapShot.OldVisitInstruction.PatientIEN = Patient.Handle;
            actionSnapShot.OldVisitInstruction.ProviderIEN = Provider.Handle;
            // Date keeps only the day of the host time.
            actionSnapShot.OldVisitInstruction.EnteredDate = Session.HostDateTime.Date;

            POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);
            
            // Removes the old entry from the login provider's list, then from the panel list.
            var opv = TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(g => g.IEN == oldPI.IEN);
            if (opv != null)
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(opv);
            opv = TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.FirstOrDefault(g => g.IEN == oldPI.IEN);
            if (opv != null)
                TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Remove(opv);
            // If the panel list is now empty, it takes the head of the login provider's list,
            // which is read before the new item is inserted below.
            if (TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Count == 0 && TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Count != 0)
                TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Insert(0, TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions[0]);
            // The replacement goes in at index 0 so it shows first.
            TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Insert(0, pi);

            // Reload, repopulate and refresh run before returning true; the caller then invokes
            // the callback.
            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);
            TargetProblemViewModel.RePopulateCVGs();
            TargetProblemViewModel.MVM.RefreshProblems();
            return true;
        }

        /// <summary>
        /// OB-note copy of ReplaceVisitInstruction, using ProblemRepos.ReplaceOBNote and the
        /// OldOBNote snapshot slot.
        /// </summary>
        bool ReplaceOBNote(string replacingText, VisitInstruction oldPI, Action callback)
        {
            var text = replacingText;

            var pi = new VisitInstruction
                {
                    IEN = oldPI.IEN,
                    ProblemIEN = TargetProblemViewModel.Problem.IEN,
                    PatientIEN = Patient.Handle,
                    VisitIEN = oldPI.VisitIEN,
                    Texts = { Value = text }
                };


            OperationResult result = ProblemRepos.ReplaceOBNote(pi);

            pi.IEN = result.Code;

            // As for visits, only an explicit false status returns false.
            if (result.StatusOk != null && !result.StatusOk.Value)
            {
                return false;
            }
            //maybe add it to change DB
            RPCActionSnapShot actionSnapShot;
            actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, pi,

                                                               RPCAction.Replace,
                                                               "Replaced a OB Note.",
                                                               "Rolling back will recover the previous OB Note--> " + oldPI.Texts.Value,
                                                               IPLType.OBNote,
                                                               IPLType.InstructionText,
                                                               InstructionType.OBNote, pi.Texts.Value, result.Code) { OldIEN = oldPI.IEN, NewIEN = pi.IEN };
            // OldOBNote is the selected OB note itself; the following lines modify it.
            actionSnapShot.OldOBNote = oldPI;
            actionSnapShot.OldOBNote.ProblemIEN = TargetProblemViewModel.Problem.IEN;
            actionSnapShot.OldOBNote.PatientIEN = Patient.Handle;
            actionSnapShot.OldOBNote.ProviderIEN = Provider.Handle;
            actionSnapShot.OldOBNote.EnteredDate = Session.HostDateTime.Date;

            POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);

            // Same list maintenance as the visit version, on the InUnitOBNotes lists.
            var opv = TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(g => g.IEN == oldPI.IEN);
            if (opv != null)
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Remove(opv);
            opv = TargetProblemViewModel.ProviderInfo.InUnitOBNotes.FirstOrDefault(g => g.IEN == oldPI.IEN);
            if (opv != null)
                TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Remove(opv);
            // Refills an emptied panel list from the login provider's head entry before the new
            // note is inserted.
            if (TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Count == 0 && TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Count != 0)
                TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Insert(0, TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes[0]);
            TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Insert(0, pi);

            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);
            TargetProblemViewModel.RePopulateCVGs();
            TargetProblemViewModel.MVM.RefreshProblems();
            return true;
        }

        /// <summary>
        /// Replaces a goal note or care plan: a new instruction with IEN 0 is sent together with
        /// the old IEN. The returned code becomes the new IEN, and the old entry is swapped out in
        /// memory.
        /// </summary>
        private bool ReplacePlanningInstruction(string replacingText, PlanningInstruction oldPI, Action callback)
        {
            string description = CellName == "Goal" ? "Replaced a goal note." : "Replaced a care planning instruction.";
            InstructionType instType = CellName == "Goal" ? InstructionType.GoalNote : InstructionType.CarePlan;
            var replTxt = replacingText;

            // All author and provider fields come from the current user, and the timestamps come
            // from the host session.
            var pi = new PlanningInstruction
            {
                IEN = 0,
                ProblemIEN = TargetProblemViewModel.Problem.IEN,
                PatientIEN = Patient.Handle,
                ProviderIEN = Provider.Handle,
                EnteredDate = Session.HostDateTime.Date,
                EnteredByIEN = Provider.Handle,
                Author = Provider.Name,
                IType = instType,
                Event = Session.HostDateTime,
                Texts = { Value = replTxt }
            };

            OperationResult result = ProblemRepos.ReplaceCarePlan(pi, oldPI.IEN);

            // A null StatusOk is treated as success here as well.
            if (result.StatusOk != null && !result.StatusOk.Value)
            {
                return false;
            }
            // Unlike the visit version, the IEN is assigned only after the status check.
            pi.IEN = result.Code;
            //maybe add it to change DB
            var actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, pi,
                                                               RPCAction.Replace, description,
                                                               "Rolling back will recover the previous Instruction--> " + oldPI.Texts.Value,
                                                               IPLType.PlanningInstruction, IPLType.InstructionText, instType, pi.Texts.Value, result.Code) { OldIEN = oldPI.IEN, NewIEN = pi.IEN };
            // The old planning instruction object is changed in place, so its author and provider
            // become the current user.
            actionSnapShot.OldPlanningInstruction = oldPI;
            actionSnapShot.OldPlanningInstruction.ProblemIEN = TargetProblemViewModel.Problem.IEN;
            actionSnapShot.OldPlanningInstruction.PatientIEN = Patient.Handle;
            actionSnapShot.OldPlanningInstruction.ProviderIEN = Provider.Handle;
            actionSnapShot.OldPlanningInstruction.EnteredDate = Session.HostDateTime.Date;
            actionSnapShot.OldPlanningInstruction.EnteredByIEN = Provider.Handle;
            actionSnapShot.OldPlanningInstruction.Author = Provider.Name;
            actionSnapShot.OldPlanningInstruction.IType = instType;
            actionSnapShot.OldPlanningInstruction.Event = Session.HostDateTime;

            POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);
            
            //remove the instruction from problem and reload

            if (CellName == "Goal")
            {
                // The new goal note goes in first, then the old IEN is searched for;
                // FirstOrDefault returns the first match in list order.
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Insert(0, pi);
                var toDelete =
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(
                        g => g.IEN == oldPI.IEN);
                if (toDelete != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Remove(toDelete);

                var toDeleteProviderGoalNote =
                TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.FirstOrDefault(
                    g => g.IEN ==
                         oldPI.IEN);
                if (toDeleteProviderGoalNote != null)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Remove(toDeleteProviderGoalNote);

                //if we deleted the only one that provider had for the latest visit, refresh the list for that provider
                if (TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Count == 0)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Insert(0, TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes[0]);
            }
            else
            {
                // Care-plan branch with the same insert, remove and refill order.
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Insert(0, pi);
                var toDelete=
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(
                        p => p.IEN == oldPI.IEN);
                if (toDelete != null)
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Remove(toDelete);

                var toDeleteProviderCarePlan =
                TargetProblemViewModel.ProviderInfo.InUnitCarePlans.FirstOrDefault(
                    p => p.IEN ==
                         oldPI.IEN);
                if (toDeleteProviderCarePlan != null)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Remove(toDeleteProviderCarePlan);

                //if we deleted the only one that provider had for the latest visit, refresh the list for that provider
                if (TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Count == 0)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Insert(0, TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans[0]);
            }

            // Reload and refresh follow the list edits; the caller runs the callback.
            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);

            TargetProblemViewModel.RePopulateCVGs();
            TargetProblemViewModel.MVM.RefreshProblems();
            return true;
        }


        /// <summary>
        /// Creates a goal note or care plan for the current problem and registers an Add snapshot.
        /// The new item goes at the head of the login provider's list and into the panel list only
        /// if that list is empty.
        /// </summary>
        void AddPlanningInstruction(String enteredText, Action callback)
        {
            string description = CellName == "Goal" ? "Created a goal note." : "Created a care planning instruction.";
            InstructionType instType = CellName == "Goal" ? InstructionType.GoalNote : InstructionType.CarePlan;

            // IEN 0 marks a new record; provider and author come from the encounter, not from
            // _loginProvider.
            var pi = new PlanningInstruction
            {
                IEN = 0,
                ProblemIEN = TargetProblemViewModel.Problem.IEN,
                PatientIEN = Patient.Handle,
                ProviderIEN = Encounter.ProviderIEN,
                EnteredDate = Session.HostDateTime.Date,
                Author = Encounter.ProviderName,
                IType = instType,
                Event = Session.HostDateTime,
                Texts = { Value = enteredText }
            };


            OperationResult result = ProblemRepos.AddCarePlan(pi);

            // On failure or a null status, nothing is recorded and no callback runs.
            if (result.StatusOk == null || !result.StatusOk.Value) return;

            // The repository's result code becomes the new IEN and is also passed to the snapshot.
            pi.IEN = result.Code;

            //maybe add it to changemanager DB
            var actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, pi,
                                        RPCAction.Add, description,
                                        "Rolling back will delete the following Instruction--> " + pi.Texts.Value,
                                        IPLType.PlanningInstruction, IPLType.InstructionText, instType, "", result.Code);


            // Registered before the in-memory insert.
            POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);
            //Insert t the problem and reload

            if (CellName == "Goal")
            {
                // Example: a panel list already holding one goal note keeps it, and the new note
                // goes only into the login provider's list.
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Insert(0, pi);
                //if it is the first time, add it to the right panel as well
                if (TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Count == 0)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Add(pi);
            }
            else if (CellName == "CarePlan")
            {
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Insert(0, pi);
                if (TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Count == 0)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Add(pi);
            }

            // The callback runs last, after RefreshProblems.
            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);
            //Reload with new values
            TargetProblemViewModel.RePopulateCVGs();
            TargetProblemViewModel.MVM.RefreshProblems();

            callback();
        }

        /// <summary>
        /// Creates a visit instruction tied to the current encounter's visit, date, location and
        /// facility, then inserts it at the head of both lists unconditionally.
        /// </summary>
        void AddVisitInstruction(String enteredText, Action callback)
        {
            // EnteredDate keeps the full host time here, whereas planning instructions use only
            // its date.
            var pi = new VisitInstruction
                {
                    IEN = 0,
                    VisitIEN = Encounter.IEN,
                    VisitDate = Encounter.ResolvedVisitDate,
                    Facility = Site.FacilityID,
                    Location = Encounter.LocationName,
                    ProblemIEN = TargetProblemViewModel.Problem.IEN,
                    PatientIEN = Patient.Handle,
                    ProviderIEN = Encounter.ProviderIEN,
                    EnteredDate = Session.HostDateTime,
                    ProviderName = Encounter.ProviderName,
                    Texts = { Value = enteredText }
                };

            OperationResult result = ProblemRepos.AddVisitInstruction(pi);

            // As with the other add paths, only StatusOk equal to true continues.
            if (result.StatusOk == null || !result.StatusOk.Value) return;

            pi.IEN = result.Code;
            
            //maybe add it to Change DB
            var actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, pi,
                                                       RPCAction.Add, "Created a visit instruction.",
                                       "Rolling back will delete the following Instruction--> " + pi.Texts.Value,
                                       IPLType.VisitInstruction, IPLType.InstructionText, InstructionType.VisitIns, "", result.Code);

            // After this registration the instruction goes first in both the login provider list
            // and the panel list.
            POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);

            //insert it to the problem and reload
            TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Insert(0, pi);
            //if this Provider does not have an instruction for this visit on the right list to display, add it.
            TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Insert(0, pi);
          
            // Reload, repopulate and refresh all precede the callback.
            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);

            //Reload with new values
            TargetProblemViewModel.RePopulateCVGs();
            TargetProblemViewModel.MVM.RefreshProblems();

            callback();
        }

        /// <summary>
        /// OB-note version of AddVisitInstruction using ProblemRepos.AddOBNote and the OBNote
        /// types.
        /// </summary>
        void AddOBNote(String enteredText, Action callback)
        {
            var pi = new VisitInstruction
                {
                    IEN = 0,
                    VisitIEN = Encounter.IEN,
                    VisitDate = Encounter.ResolvedVisitDate,
                    Facility = Site.FacilityID,
                    Location = Encounter.LocationName,
                    ProblemIEN = TargetProblemViewModel.Problem.IEN,
                    PatientIEN = Patient.Handle,
                    ProviderIEN = Encounter.ProviderIEN,
                    EnteredDate = Session.HostDateTime,
                    ProviderName = Encounter.ProviderName,
                    Texts = { Value = enteredText }
                };

            OperationResult result = ProblemRepos.AddOBNote(pi);

            // Same failure rule: null or false status stops before anything is recorded.
            if (result.StatusOk == null || !result.StatusOk.Value) return;

            pi.IEN = result.Code;
            
            //maybe add it to Change DB
            var actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, pi,
                                                       RPCAction.Add, "Created a OB Note.",
                                       "Rolling back will delete the following Instruction--> " + pi.Texts.Value,
                                       IPLType.OBNote, IPLType.InstructionText, InstructionType.OBNote, "", result.Code);

            // The same instance is inserted into both OB-note lists below.
            POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);

            //insert it to the problem and reload
            TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Insert(0, pi);
            //if this Provider does not have an instruction for this visit on the right list to display, add it.
            TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Insert(0, pi);
          
            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);

            //Reload with new values
            TargetProblemViewModel.RePopulateCVGs();
            TargetProblemViewModel.MVM.RefreshProblems();

            callback();
        }

        /// <summary>
        /// Physically deletes an unsigned goal note or care plan by IEN. It then registers a Delete
        /// snapshot holding a rebuilt copy of the text and removes the IEN from both lists.
        /// </summary>
        void DirectUnsignedDeletePlanningInstruction(Action callback)
        {
            string description = CellName == "Goal" ? "Deleted a goal note." : "Deleted a care planning instruction.";
            var instType = CellName == "Goal" ? InstructionType.GoalNote : InstructionType.CarePlan;
             // The IEN comes from the live selection, while the snapshot text comes from the
             // cached TargetPI.
             var eIEN = CellName == "Goal" ? POVVM.SelectedProblemViewModel.SelectedGoalNote.IEN : POVVM.SelectedProblemViewModel.SelectedCarePlan.IEN;
            
            // If the delete fails, the method returns before the snapshot is built or the lists
            // change.
            OperationResult result = ProblemRepos.DeleteInstruction(instType, eIEN);

            if (result.StatusOk == null || !result.StatusOk.Value) return;

            // The rebuilt record has IEN 0, Event set 2 minutes and EnteredDate 3 minutes after
            // host time: for a host time of 10:00, that is 10:02 and 10:03.
            var pi = new PlanningInstruction
            {
                IEN = 0,
                PatientIEN = Patient.Handle,
                ProblemIEN = TargetProblemViewModel.Problem.IEN,
                ProviderIEN = Encounter.ProviderIEN,
                EnteredDate = Session.HostDateTime.AddMinutes(3),
                Author = Encounter.ProviderName,
                IType = instType,
                Event = Session.HostDateTime.AddMinutes(2),
                Texts = { Value = TargetPI.Texts.Value.Replace("\r\n", " ").Trim() }
            };

            //maybe add it to Change DB
            var actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, pi,
                                        RPCAction.Delete, description,
                                        "Rolling back will restore the previous Instruction--> " + TargetPI.Texts.Value,
                                        IPLType.PlanningInstruction, IPLType.InstructionText, instType, "", 0L) { OldIEN = TargetPI.IEN};
            // OldIEN carries the deleted IEN, and the result code is passed as 0.
            POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);
            //remove the instruction from problem and reload

            if (CellName == "Goal")
            {
                // Matches on the selection's IEN, not TargetPI's.
                var toDelete =
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(
                        g => g.IEN == POVVM.SelectedProblemViewModel.SelectedGoalNote.IEN);
                if (toDelete != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Remove(toDelete);

                var toDeleteProviderGoalNote =
                TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.FirstOrDefault(
                    g => g.IEN ==
                         POVVM.SelectedProblemViewModel.SelectedGoalNote.IEN);
                if (toDeleteProviderGoalNote != null)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Remove(toDeleteProviderGoalNote);

                //if we deleted the only one that provider had for the latest visit, refresh the list for that provider
                if(TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Count == 0 && TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Count != 0)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Add(TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes[0]);
            }
            else
            {
                var toDeleteCarePlan =
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(
                        c => c.IEN == POVVM.SelectedProblemViewModel.SelectedCarePlan.IEN);
                if (toDeleteCarePlan != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Remove(toDeleteCarePlan);

                var toDeleteProviderCarePlan =
            TargetProblemViewModel.ProviderInfo.InUnitCarePlans.FirstOrDefault(
                c => c.IEN ==
                     POVVM.SelectedProblemViewModel.SelectedCarePlan.IEN);
                if (toDeleteProviderCarePlan != null)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Remove(toDeleteProviderCarePlan);

                //if we deleted the only one that provider had for the latest visit, refresh the list for that provider
                if (TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Count == 0 && TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Count != 0)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Add(TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans[0]);
            }

            // No RefreshProblems call is made before the callback on this path.
            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);

            //Reload with new values
            TargetProblemViewModel.RePopulateCVGs();
            callback();
        }

        /// <summary>
        /// Signed visit instructions are marked entered in error; unsigned ones are deleted
        /// directly.
        /// </summary>
        private void DeleteVisitInstruction(bool logicalDelete, string otherReason, Action callback)
        {
            if (logicalDelete)
            {
                LogicalDeleteVisitInstruction(otherReason, callback);
                return;
            }
            DirectDeleteVisitInstruction(callback);
        }

        /// <summary>
        /// Same split for OB notes.
        /// </summary>
        private void DeleteOBNote(bool logicalDelete, string otherReason, Action callback)
        {
            if (logicalDelete)
            {
                LogicalDeleteOBNote(otherReason, callback);
                return;
            }
            DirectDeleteOBNote(callback);
        }

        /// <summary>
        /// Deletes the selected visit instruction by IEN, records a Delete snapshot, and removes it
        /// from three lists: the login provider's, the problem's VisitInstructions and the panel's.
        /// </summary>
        private void DirectDeleteVisitInstruction(Action callback)
        {
        
            OperationResult result = ProblemRepos.DeleteInstruction(InstructionType.VisitIns, POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IEN);

            if (result.StatusOk == null || !result.StatusOk.Value) return;

            // The rebuilt copy uses the current encounter's IEN, not the deleted item's visit, and
            // EnteredDate is 3 minutes past host time.
            var targetVI = new VisitInstruction
                {
                    IEN = 0,
                    PatientIEN = Patient.Handle,
                    ProblemIEN = TargetProblemViewModel.Problem.IEN,
                    ProviderIEN = Encounter.ProviderIEN,
                    EnteredDate = Session.HostDateTime.AddMinutes(3),
                    ProviderName = Encounter.ProviderName,
                    VisitIEN = Encounter.IEN,
                    Texts = { Value = TargetVI.Texts.Value.Replace("\r\n", " ").Trim() }
                };

            //maybe add it to Change DB
            var actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, targetVI,
                                                       RPCAction.Delete, "Deleted a Visit instruction.",
                                                       "Rolling back will restore the previous Instruction--> " + TargetVI.Texts.Value,
                                                       IPLType.VisitInstruction, IPLType.InstructionText,
                                                       InstructionType.VisitIns, "", 0L) { OldIEN = TargetVI.IEN };
            // Registered before any list is edited.
            POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);

            //remove the instruction from problem and reload
        
            var toDelete =
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(
                    v => v.IEN == POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IEN);
            if (toDelete != null)
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(toDelete);

            // Visit deletions also clear the problem row's own VisitInstructions list.
            var toDelete2=
                TargetProblemViewModel.VisitInstructions.FirstOrDefault(
                    v => v.IEN == POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IEN);
            if (toDelete2 != null)
                TargetProblemViewModel.VisitInstructions.Remove(toDelete2);


            var toDelete3 =
                TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.FirstOrDefault(
                    v => v.IEN == POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IEN);
            if (toDelete3 != null)
                TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Remove(toDelete3);

            //if we deleted the only one that provider had for the latest visit, refresh the list for that provider
            if(TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Count == 0 && TargetProblemViewModel.VisitInstructions.Count > 0)
            {
                var loginProviderVisitInstructionForLatestVisit = TargetProblemViewModel.VisitInstructions.FirstOrDefault(v => v.VisitIEN == targetVI.VisitIEN);
                if(loginProviderVisitInstructionForLatestVisit != null && loginProviderVisitInstructionForLatestVisit.ProviderIEN == _loginProvider.IEN)
                    TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Add(loginProviderVisitInstructionForLatestVisit);
            }
        
            
            // The reload follows the list edits; the callback runs last.
            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);

            //Reload with new values
            TargetProblemViewModel.RePopulateCVGs();
            callback();
        }

        /// <summary>
        /// Marks the cached visit instruction entered in error with an empty type and the given
        /// reason, registers a LogicalDelete snapshot and drops it from all three lists.
        /// </summary>
        private void LogicalDeleteVisitInstruction(string otherReason, Action callback)
        {
           
            // A failed or null status leaves everything unchanged.
            OperationResult result = ProblemRepos.SetVisitInstructionEnteredInError(TargetVI, "", otherReason);

            if (result.StatusOk == null || !result.StatusOk.Value) return;

            // The clone becomes the snapshot item; the fields below stamp it with the login
            // provider, and its VisitIEN stays that of the original visit.
            var oldPI = TargetVI.Clone();

            oldPI.ProviderIEN = _loginProvider.IEN;
                                oldPI.PatientIEN = Patient.Handle; oldPI.SignedDate = TargetVI.SignedDate;
                                oldPI.ProviderName = Encounter.ProviderName;
                                //scrub out all the new lines
                                oldPI.Texts.Value = TargetVI.Texts.Value.Replace("\r\n", " ").Trim();
                                oldPI.VisitIEN = TargetVI.VisitIEN;
                                //maybe add it to Change DB
            var actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, oldPI,
                                       RPCAction.LogicalDelete, "Deleted a visit instruction.",
                                       "Rolling back will restore the previous Instruction--> " + TargetVI.Texts.Value,
                                       IPLType.VisitInstruction, IPLType.InstructionText, InstructionType.VisitIns, "", 0L) { OldIEN = TargetVI.IEN, OldVisitInstruction = TargetVI };


                // OldVisitInstruction is TargetVI itself, so these lines modify the selected
                // instruction.
                actionSnapShot.OldVisitInstruction.ProblemIEN = TargetProblemViewModel.Problem.IEN;
                actionSnapShot.OldVisitInstruction.PatientIEN = Patient.Handle;
                actionSnapShot.OldVisitInstruction.ProviderIEN = TargetVI.ProviderIEN;
                actionSnapShot.OldVisitInstruction.EnteredDate = Session.HostDateTime.Date;
                actionSnapShot.OldVisitInstruction.ProviderName = TargetVI.ProviderName;

                // Registered before the removals.
                POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);

                //delete the instruction from problem and reload
                var toDelete =
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(
                        v => v.IEN == TargetVI.IEN);
                if (toDelete != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(toDelete);

                // Removes the entry from the problem's VisitInstructions too.
                var toDelete2 =
                    TargetProblemViewModel.VisitInstructions.FirstOrDefault(v => v.IEN == TargetVI.IEN);
                if (toDelete2 != null)
                    TargetProblemViewModel.VisitInstructions.Remove(toDelete2);


                var toDelete3 =
                    TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.FirstOrDefault(
                        v => v.IEN == TargetVI.IEN);
                if (toDelete3 != null)
                    TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Remove(toDelete3);

                
                //Reload with new values
                TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);
                // Here reload and repopulate run before the empty-panel refill, unlike in the
                // direct delete.
                TargetProblemViewModel.RePopulateCVGs();
                //if we deleted the only one that provider had for the latest visit, refresh the list for that provider
                if (TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Count == 0 && TargetProblemViewModel.VisitInstructions.Count > 0)
                {
                    // Looks for an instruction from the same visit as the deleted one and adds it
                    // only if the login provider wrote it.
                    var loginProviderVisitInstructionForLatestVisit = TargetProblemViewModel.VisitInstructions.FirstOrDefault(v => v.VisitIEN == oldPI.VisitIEN);
                    if (loginProviderVisitInstructionForLatestVisit != null && loginProviderVisitInstructionForLatestVisit.ProviderIEN == _loginProvider.IEN)
                        TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Add(loginProviderVisitInstructionForLatestVisit);
                }

            // The callback runs whether or not the refill happened.
            callback();
        }

        /// <summary>
        /// OB-note version of the logical delete, using SetOBNoteEnteredInError and the OBNotes
        /// lists.
        /// </summary>
        private void LogicalDeleteOBNote(string otherReason, Action callback)
        {
           
            // The type argument is empty; only the reason from the dialog is passed.
            OperationResult result = ProblemRepos.SetOBNoteEnteredInError(TargetOB, "", otherReason);

            if (result.StatusOk == null || !result.StatusOk.Value) return;

            var oldPI = TargetOB.Clone();

            oldPI.ProviderIEN = _loginProvider.IEN;
                                oldPI.PatientIEN = Patient.Handle; oldPI.SignedDate = TargetOB.SignedDate;
                                oldPI.ProviderName = Encounter.ProviderName;
                                //scrub out all the new lines
                                oldPI.Texts.Value = TargetOB.Texts.Value.Replace("\r\n", " ").Trim();
                                oldPI.VisitIEN = TargetOB.VisitIEN;
                                //maybe add it to Change DB
            var actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, oldPI,
                                       RPCAction.LogicalDelete, "Deleted a OB note.",
                                       "Rolling back will restore the previous OB note--> " + TargetOB.Texts.Value,
                                       IPLType.OBNote, IPLType.InstructionText, InstructionType.OBNote, "", 0L) { OldIEN = TargetOB.IEN, OldOBNote = TargetOB };


                // OldOBNote is TargetOB itself and is modified in place.
                actionSnapShot.OldOBNote.ProblemIEN = TargetProblemViewModel.Problem.IEN;
                actionSnapShot.OldOBNote.PatientIEN = Patient.Handle;
                actionSnapShot.OldOBNote.ProviderIEN = TargetOB.ProviderIEN;
                actionSnapShot.OldOBNote.EnteredDate = Session.HostDateTime.Date;
                actionSnapShot.OldOBNote.ProviderName = TargetOB.ProviderName;

                POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);

                //delete the instruction from problem and reload
                var toDelete =
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(
                        v => v.IEN == TargetOB.IEN);
                if (toDelete != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Remove(toDelete);

                // Also removes the note from the problem's OBNotes list.
                var toDelete2 =
                    TargetProblemViewModel.OBNotes.FirstOrDefault(v => v.IEN == TargetOB.IEN);
                if (toDelete2 != null)
                    TargetProblemViewModel.OBNotes.Remove(toDelete2);


                var toDelete3 =
                    TargetProblemViewModel.ProviderInfo.InUnitOBNotes.FirstOrDefault(
                        v => v.IEN == TargetOB.IEN);
                if (toDelete3 != null)
                    TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Remove(toDelete3);

                
                //Reload with new values
                TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);
                // As in the visit version, repopulating comes before the refill check.
                TargetProblemViewModel.RePopulateCVGs();
                //if we deleted the only one that provider had for the latest visit, refresh the list for that provider
                if (TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Count == 0 && TargetProblemViewModel.OBNotes.Count > 0)
                {
                    // Refills the panel only with a note from the same visit written by the login
                    // provider.
                    var loginProviderVisitInstructionForLatestVisit = TargetProblemViewModel.OBNotes.FirstOrDefault(v => v.VisitIEN == oldPI.VisitIEN);
                    if (loginProviderVisitInstructionForLatestVisit != null && loginProviderVisitInstructionForLatestVisit.ProviderIEN == _loginProvider.IEN)
                        TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Add(loginProviderVisitInstructionForLatestVisit);
                }

            callback();
        }


        /// <summary>
        /// Deletes the selected OB note through ProblemRepos.DeleteOBNote and mirrors
        /// DirectDeleteVisitInstruction for the OB lists.
        /// </summary>
        private void DirectDeleteOBNote(Action callback)
        {
        
            // Uses a dedicated delete call instead of DeleteInstruction.
            OperationResult result = ProblemRepos.DeleteOBNote(POVVM.SelectedProblemViewModel.SelectedOBNote.IEN);

            if (result.StatusOk == null || !result.StatusOk.Value) return;

            // Rebuilt copy for rollback: IEN 0, the current encounter's VisitIEN, and EnteredDate
            // 3 minutes past host time.
            var targetOB = new VisitInstruction
                {
                    IEN = 0,
                    PatientIEN = Patient.Handle,
                    ProblemIEN = TargetProblemViewModel.Problem.IEN,
                    ProviderIEN = Encounter.ProviderIEN,
                    EnteredDate = Session.HostDateTime.AddMinutes(3),
                    ProviderName = Encounter.ProviderName,
                    VisitIEN = Encounter.IEN,
                    Texts = { Value = TargetOB.Texts.Value.Replace("\r\n", " ").Trim() }
                };

            //maybe add it to Change DB
            var actionSnapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, targetOB,
                                                       RPCAction.Delete, "Deleted a OB Note.",
                                                       "Rolling back will restore the previous OB Note--> " + TargetOB.Texts.Value,
                                                       IPLType.OBNote, IPLType.InstructionText,
                                                       InstructionType.OBNote, "", 0L) { OldIEN = TargetOB.IEN };
            POVVM.ChangeManager.RegisterRPCAction(actionSnapShot);

            //remove the instruction from problem and reload
        
            var toDelete =
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(
                    v => v.IEN == POVVM.SelectedProblemViewModel.SelectedOBNote.IEN);
            if (toDelete != null)
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Remove(toDelete);

            // Removes the note from the problem's OBNotes list as well.
            var toDelete2=
                TargetProblemViewModel.OBNotes.FirstOrDefault(
                    v => v.IEN == POVVM.SelectedProblemViewModel.SelectedOBNote.IEN);
            if (toDelete2 != null)
                TargetProblemViewModel.OBNotes.Remove(toDelete2);


            var toDelete3 =
                TargetProblemViewModel.ProviderInfo.InUnitOBNotes.FirstOrDefault(
                    v => v.IEN == POVVM.SelectedProblemViewModel.SelectedOBNote.IEN);
            if (toDelete3 != null)
                TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Remove(toDelete3);

            //if we deleted the only one that provider had for the latest visit, refresh the list for that provider
            if(TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Count == 0 && TargetProblemViewModel.OBNotes.Count > 0)
            {
                // The refill matches the encounter's visit and keeps only a note owned by the
                // login provider.
                var loginProviderVisitInstructionForLatestOBNote = TargetProblemViewModel.OBNotes.FirstOrDefault(v => v.VisitIEN == targetOB.VisitIEN);
                if(loginProviderVisitInstructionForLatestOBNote != null && loginProviderVisitInstructionForLatestOBNote.ProviderIEN == _loginProvider.IEN)
                    TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Add(loginProviderVisitInstructionForLatestOBNote);
            }            
            TargetProblemViewModel.Problem = TargetProblemViewModel.MVM.LoadProblem(TargetProblemViewModel.Problem);

            //Reload with new values
            TargetProblemViewModel.RePopulateCVGs();
            callback();
        }
        
        /// <summary>
        /// Caches for the Target* getters; TargetPI's setter can also write this field directly.
        /// </summary>
        private PlanningInstruction _targetPI;
        /// <summary>
        /// Filled once by TargetVI and never cleared.
        /// </summary>
        private VisitInstruction _targetVI;
        /// <summary>
        /// Filled once by TargetOB and never cleared.
        /// </summary>
        private VisitInstruction _targetOB;
        /// <summary>
        /// Readonly and created with the instance; the constructor copies the user's handle and
        /// name into it.
        /// </summary>
        private readonly ProviderRecord _loginProvider = new ProviderRecord();
    }
}
