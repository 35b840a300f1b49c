/*
 * Backs an editor for one problem's visit instruction, OB note, goal note and care plan text, and
 * it also manages that problem's treatment and education details. The constructor registers four
 * e-signature types and takes a trimmed snapshot of each of the four texts. SaveCommand calls
 * SaveVI, SaveCP, SaveGN and SaveOB in that order. Each of these writes through ProblemRepos,
 * records an RPCActionSnapShot with PVM.ChangeManager so the change can be rolled back, updates
 * PVM's matching list and reloads Problem. SaveCommand then queues unsigned signature items, runs
 * a signature review if any text changed and closes through CloseCallback. Problem and PVM must be
 * set before most members are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using NORVOTRO.Model;
using CSS_Patient;
using CSS_Encounter;
using CSS_User;
using NORVOTRO.Util;
using CIA_CSS;
using CSS_Site;
using MSC.VC.Common;
using System.Windows.Input;
using NORVOTRO.View;
using System.Collections;
using System.Windows.Controls;
using NORVOTRO.Templates;
using System.Windows.Threading;
using BEHESigService;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// The hosting view is closed through CloseCallback. It receives null from CloseCommand and the
    /// reloaded Problem from a completed SaveCommand.
    /// </summary>
    public class CVGViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        #region Properties


        /// <summary>
        /// Resolved once per instance by ProgID from the current session. The constructor's
        /// registrations and every Add, Review and Remove in SaveCommand go through this one
        /// reference.
        /// </summary>
        readonly ESigService ESig = (ESigService)VCInit.VCSession().FindServiceByProgID("BEHESigService.ESigService");

        /// <summary>
        /// The VCInit context properties hold no state and re-read the session objects on every
        /// access.
        /// </summary>
        ICSS_Patient Patient { get { return VCInit.VCPatient(); } }
        /// <summary>
        /// Each access constructs a new NewEncounter. Reads such as Encounter.IEN,
        /// Encounter.ProviderIEN and Encounter.LocationName therefore each come from a separate
        /// instance.
        /// </summary>
        NewEncounter Encounter { get { return new NewEncounter(); } }
        ICSS_User Provider { get { return VCInit.VCUser(); } }
        ICSS_Session Session { get { return VCInit.VCSession(); } }
        ICSS_Site Site { get { return VCInit.VCSite(); } }
        /// <summary>
        /// These snapshots are taken once in the constructor and never reassigned. SaveCommand
        /// compares the trimmed current texts against them to decide whether to open the signature
        /// review.
        /// </summary>
        private readonly string _savedVI;
        private readonly string _savedOB;
        private readonly string _savedCP;
        private readonly string _savedGN;

        /// <summary>
        /// Caches the readiness choices shown to the user, filled lazily from the keys of
        /// _readinessDic.
        /// </summary>
        List<string> _readinessStrings = new List<string>();
        public List<String> ReadinessStrings
        {
            get
            {
                // The keys are copied only while the cache is empty. After a normal construction
                // the dictionary always holds at least the "" key, so the copy happens once. If
                // the constructor failed before filling the dictionary, the list stays empty and
                // is re-copied on each read.
                if (_readinessStrings.Count == 0)
                {
                    _readinessStrings = _readinessDic.Keys.ToList<string>();
                }
                return _readinessStrings;
            }
        }
        /// <summary>
        /// Maps each readiness term to its IEN, plus a blank term mapped to 0. Add throws on a
        /// duplicate Term. That exception is caught by the constructor's catch, which stops the
        /// remaining constructor steps.
        /// </summary>
        readonly Dictionary<string, int> _readinessDic = new Dictionary<string, int>();

        /// <summary>
        /// OldIEN and NewIEN are set only by the signed-replace branches of SaveGN and SaveCP. They
        /// hold the replaced record's IEN and the IEN returned for its replacement.
        /// </summary>
        public long OldIEN { get; set; }
        public long NewIEN { get; set; }
        public PlanningInstructionDTO ReplacingPlanningInstruction { get; set; }
        public PlanningInstruction NewPlanningInstruction { get; set; }
        public PlanningInstruction OldPlanningInstruction { get; set; }
        public VisitInstructionDTO ReplacingVisitInstruction { get; set; }
        /// <summary>
        /// The Original texts start equal to the constructor snapshots. The Save methods reset them
        /// to the current text when PVM's matching list is empty, and they become the "restore"
        /// text in update and replace rollback messages.
        /// </summary>
        public String OriginalGoalNoteText { get; set; }
        public String OriginalCarePlanText { get; set; }
        public String OriginalVisitText { get; set; }
        public String OriginalOBNoteText { get; set; }

        public ProblemViewModel PVM { get; set; }

        /// <summary>
        /// SaveCommand does nothing at all while this is null. CloseCommand skips the call but
        /// still sets IsClosing.
        /// </summary>
        public Action<ProblemRecord> CloseCallback { get; set; }
        
        public ProblemRecord Problem { get; set; }

        public string SelectedColumn { get; set; }
        /// <summary>
        /// The four instruction objects start fresh and empty. The constructor snapshots their
        /// Texts.Value, and the template command and the Save methods read and modify the same
        /// instances.
        /// </summary>
        VisitInstruction _vi = new VisitInstruction();
        VisitInstruction _ob = new VisitInstruction();
        PlanningInstruction _cp = new PlanningInstruction();
        PlanningInstruction _gn = new PlanningInstruction();
        TreatmentRecord _tr = new TreatmentRecord();

        List<EducationRecord> _selectedEdSubtopics = new List<EducationRecord>();

        /// <summary>
        /// Passes through the repository flag without caching it.
        /// </summary>
        public bool IsBEHPovCvg { get { return Model.Repository.ProblemRepos.IsBEHPovCvg; } }

        public VisitInstruction VI { get { return _vi; } set { _vi = value; NotifyPropertyChanged("VI"); } }
        public VisitInstruction OB { get { return _ob; } set { _ob = value; NotifyPropertyChanged("OB"); } }
        public PlanningInstruction CP { get { return _cp; } set { _cp = value; NotifyPropertyChanged("CP"); } }
        public PlanningInstruction GN { get { return _gn; } set { _gn = value; NotifyPropertyChanged("GN"); } }
        public TreatmentRecord TR { get { return _tr; } set { _tr = value; NotifyPropertyChanged("TR"); } }
        /// <summary>
        /// Reads and writes Problem.Treatments directly, so a Problem must be assigned before
        /// binding. The setter replaces the list on the current Problem object.
        /// </summary>
        public List<TreatmentRecord> SelectedTreatments
        { 
            get { return Problem.Treatments; } 
            set { Problem.Treatments = value; NotifyPropertyChanged("SelectedTreatments");} 
        }

        WordProcessingField _treatmentDetail;
        /// <summary>
        /// The getter rebuilds the field from SelectedTreatments on every read, so a value given to
        /// the setter is replaced on the next get. The setter's effect is to raise the change
        /// notification so bindings re-read the rebuilt field.
        /// </summary>
        public WordProcessingField TreatmentDetail
        {
            get
            {
                _treatmentDetail = GetTreatmentDetail();
                return _treatmentDetail;
            }
            set
            {
                _treatmentDetail = value;
                NotifyPropertyChanged("TreatmentDetail");                    
            }
        }

        WordProcessingField _educationDetail;
        /// <summary>
        /// Like TreatmentDetail, this getter always rebuilds its value, here through
        /// GetEducationDetail. The setter's useful effect is the EducationDetail notification.
        /// </summary>
        public WordProcessingField EducationDetail
        {
            get
            {
                _educationDetail = GetEducationDetail();
                return _educationDetail ;
            }
            set
            {
                _educationDetail = value;
                NotifyPropertyChanged("EducationDetail");
            }
        }
        /// <summary>
        /// Emits one row per distinct SNOMEDDesc. For example, treatments described "A", "A" and
        /// "B" give two rows, "A" and "B".
        /// </summary>
        private WordProcessingField GetTreatmentDetail()
        {
            WordProcessingField field = new WordProcessingField();
            var list = (from s in SelectedTreatments
                        select s.SNOMEDDesc).Distinct().ToList();
            foreach (string tr in list)
            {
                field.AddRow(tr);
            }
            return field;
        }

        /// <summary>
        /// Copies PVM.EducationSummary into a new list on every read, so changes to the returned
        /// list do not reach PVM.
        /// </summary>
        public List<string> EducationProvided
        {
            get
            {
                return PVM.EducationSummary.ToList();
            }
        }
        /// <summary>
        /// Builds the education summary text from the Problem-backed properties. For level "Good",
        /// duration 15, readiness "Eager" and subtopics X and Y, the rows are "Comprehension Level:
        /// Good", "Length: 15 mins", "Readiness to Learn: Eager", a blank row, "X" and "Y".
        /// </summary>
        private WordProcessingField GetEducationDetail()
        {
            WordProcessingField field = new WordProcessingField();
            if (ComprehensionLevel.IsNotNullOrEmpty() && ComprehensionLevel.Length > 0)
            {
                field.AddRow("Comprehension Level: " + ComprehensionLevel);
            }
            // A duration of zero or less omits the Length row.
            if (EducationDuration > 0)
            {
                field.AddRow("Length: " + EducationDuration + " mins");
            }
            // Only null is excluded here, so a blank readiness term still produces "Readiness to
            // Learn: " with nothing after it.
            if (ReadinessString != null)
            {
                field.AddRow("Readiness to Learn: " + ReadinessString);
            }
            // This blank separator row is always written, even when no header rows precede it.
            field.AddRow("");

            if (SelectedEdSubtopics.Count > 0)
            {
                foreach (EducationRecord edu in SelectedEdSubtopics)
                {
                    field.AddRow(edu.Topic);
                }
            }
            return field;
        }
        /// <summary>
        /// The setter raises EducationDetail rather than its own name, because the detail text
        /// lists these subtopics and must refresh when they change.
        /// </summary>
        public List<EducationRecord> SelectedEdSubtopics
        {
            get
            {
                return _selectedEdSubtopics;
            }
            set
            {
                _selectedEdSubtopics = value;
                NotifyPropertyChanged("EducationDetail");
            }
        }
        ObservableCollection<EducationRecord> _edSubtopics;
        /// <summary>
        /// Loads the subtopic catalogue from the repository once. On every read it then marks the
        /// problem's existing educations as selected.
        /// </summary>
        public ObservableCollection<EducationRecord> EdSubtopics
        {
            get
            {
                if (_edSubtopics == null)
                {
                    _edSubtopics = Model.Repository.ProblemRepos.GetEdSubtopics();
                }

                EducationRecord edRecord;
                foreach (EducationRecord edu in Problem.Educations)
                {
                    // Topics match case-insensitively through ToUpper. For example, a catalogue
                    // entry "DIET" is marked selected for a problem education "diet".
                    edRecord = _edSubtopics.FirstOrDefault(e => e.Topic.ToUpper() == edu.Topic.ToUpper());
                    if (edRecord == null)
                    {
                        // An education with no catalogue match is appended as a new selected
                        // record copied from the problem's entry. Later reads then find it by
                        // topic and only set IsSelected, so repeated reads add no duplicates.
                        edRecord = new EducationRecord()
                        {
                            IEN = edu.IEN,
                            Topic = edu.Topic,
                            EdMneumonic = edu.EdMneumonic,
                            EducationDate = edu.EducationDate,
                            ProviderIEN = edu.ProviderIEN,
                            ProviderName = edu.ProviderName,
                            IsSelected = true
                        };
                        _edSubtopics.Add(edRecord);
                    }
                    else
                    {
                        edRecord.IsSelected = true;
                    }
                }

                return _edSubtopics;
            }
        }

        ObservableCollection<String> _comprehensionLevels;
        /// <summary>
        /// After the first load the getter appends one blank choice so the level can be cleared. A
        /// list assigned through the setter gets no blank entry added.
        /// </summary>
        public ObservableCollection<String> ComprehensionLevels
        {
            get
            {
                if (_comprehensionLevels == null)
                {
                    _comprehensionLevels = Model.Repository.ProblemRepos.GetComprehensionLevels();
                    _comprehensionLevels.Add("");
                }

                return _comprehensionLevels;
            }
            set
            {
                _comprehensionLevels = value;
                NotifyPropertyChanged("ComprehensionLevels");
            }
        }


        /// <summary>
        /// Passes through the repository's readiness records. The constructor reads the same source
        /// to fill _readinessDic.
        /// </summary>
        public IList<ReadinessRecord> ReadinessRecords { get { return Model.Repository.ProblemRepos.ReadinessRecords; } }
        bool _problemHasEducations;
        /// <summary>
        /// A stored flag with change notification. It is independent of HasEducations, which is
        /// computed live.
        /// </summary>
        public bool ProblemHasEducations
        {
            get
            {
                return _problemHasEducations;
            }
            set
            {
                _problemHasEducations = value;
                NotifyPropertyChanged("ProblemHasEducations");
            }
        }
        /// <summary>
        /// Computed from PVM.Problem rather than this.Problem. It is one of the conditions that
        /// enable SaveCommand.
        /// </summary>
        public bool HasEducations
        {
            get
            {
                return PVM.Problem.Educations.Any();
            }
        }

        /// <summary>
        /// Each flag is set to true by TemplateSelectionCommand after it appends template text to
        /// the matching instruction. The setters raise their own property names.
        /// </summary>
        bool _cpIsFocused;
        bool _gnIsFocused;
        bool _viIsFocused;
        bool _obIsFocused;
        public bool VIIsFocused
        {
            get
            {
                return _viIsFocused;
            }
            set
            {
                _viIsFocused = value;
                NotifyPropertyChanged("VIIsFocused");
            }
        }
        public bool OBIsFocused
        {
            get
            {
                return _obIsFocused;
            }
            set
            {
                _obIsFocused = value;
                NotifyPropertyChanged("OBIsFocused");
            }
        }
        public bool GNIsFocused
        {
            get
            {
                return _gnIsFocused;
            }
            set
            {
                _gnIsFocused = value;
                NotifyPropertyChanged("GNIsFocused");
            }
        }
        public bool CPIsFocused
        {
            get
            {
                return _cpIsFocused;
            }
            set
            {
                _cpIsFocused = value;
                NotifyPropertyChanged("CPIsFocused");
            }
        }
        #endregion
        /// <summary>
        /// PVM must be assigned before the try block, since HasEducations, SaveCommand and the Save
        /// methods all depend on it. Any exception in the block is shown as a message and skips the
        /// remaining steps. For example, a failed RegisterType leaves _readinessDic empty and the
        /// _saved snapshots null.
        /// </summary>
        public CVGViewModel(ProblemViewModel pvm)
        {
            PVM = pvm;
            try
            {
                // The group and all four type numbers are registered with the same "CVG " string,
                // trailing space included. SaveCommand later adds items under these four type
                // numbers.
                ESig.RegisterGroup("CVG ");
                ESig.RegisterType(835, "CVG ");
                ESig.RegisterType(836, "CVG ");
                ESig.RegisterType(837, "CVG ");
                ESig.RegisterType(838, "CVG ");

                foreach (var r in Model.Repository.ProblemRepos.ReadinessRecords)
                {
                    _readinessDic.Add(r.Term, r.IEN);
                }
                // The blank term is added after the repository terms, so it maps to IEN 0 and
                // appears as the last key.
                _readinessDic.Add("", 0);
                // Each chained assignment stores the same trimmed text in both the Original
                // property and the readonly snapshot. The two begin equal, but only the Original
                // value is changed later.
                OriginalVisitText = _savedVI = VI.Texts.Value.Trim();
                OriginalCarePlanText = _savedCP = CP.Texts.Value.Trim();
                OriginalGoalNoteText = _savedGN = GN.Texts.Value.Trim();
                OriginalOBNoteText = _savedOB = OB.Texts.Value.Trim();

            }
            catch (Exception e)
            { 
                ShowMessage(e.Message + "\r\n\r\n" + e.StackTrace, "CVGViewModel Constructor error");
            }

        }

        #region Commands
     
        /// <summary>
        /// The command parameter must be a string, since it is cast directly. Piece with "^" and 2
        /// gives the title prefix, and Piece with "^" and 3 gives the group used to choose the
        /// target text.
        /// </summary>
        public ICommand TemplateSelectionCommand
        {
            get
            {
                return GetCommand("TemplateSelectionCommand", (cp) =>
                {
                    var dt = (string)cp;
                    var vm = new TemplateViewModel()
                    {
                        Title = dt.Piece("^", 2) + " Template",
                        TemplateID = dt
                    };
                    var templateGroup = dt.Piece("^", 3);
                    // When the view model reports an empty TemplateStr, the command returns
                    // without creating a dialog.
                    if (vm.TemplateStr == "")
                        return;
                    var dlg = new TemplateView();
                    vm.TView = dlg;
                    dlg.Context = vm;
                    // The Template is built and its Text is read while the wait cursor is shown.
                    using (new BusyCursor(Cursors.Wait))
                    {
                        vm.Template = new Template(vm.TemplateStr)
                        {
                            View = dlg,
                            FDialog = true,
                            FRealType = TemplateType.TtGroup
                        };
                        var templateText = vm.Template.Text;
                    }
                    // The callback closes the dialog first. A null result means nothing is
                    // inserted into any text.
                    vm.CloseCallback = (cr) =>
                                            {
                                                dlg.Close();
                                                if (cr != null)
                                                {
                                                    {

                                                        // The boilerplate is copied into a list that GetText
                                                        // then fills by reference, giving the lines to
                                                        // insert.
                                                        var tags = vm.Template.FBoilerplate.ToList();
                                                        vm.Template.View.GetText(ref tags, true);
                                                        // The group comparison is exact and case-sensitive.
                                                        // Each line is trimmed and appended as a row to the
                                                        // chosen text, then the focus flag and the property
                                                        // notification are raised.
                                                        if (templateGroup == "VI")
                                                        {
                                                            foreach (string tag in tags)
                                                            {
                                                                VI.Texts.AddRow(tag.Trim());
                                                            }
                                                            VIIsFocused = true;
                                                            NotifyPropertyChanged("VI");
                                                        }
                                                        else if (templateGroup == "OB")
                                                        {
                                                            foreach (string tag in tags)
                                                            {
                                                                OB.Texts.AddRow(tag.Trim());
                                                            }
                                                            OBIsFocused = true;
                                                            NotifyPropertyChanged("OB");
                                                        }
                                                        else if (templateGroup == "GN")
                                                        {
                                                            foreach (string tag in tags)
                                                            {
                                                                GN.Texts.AddRow(tag.Trim());
                                                            }
                                                            GNIsFocused = true;
                                                            NotifyPropertyChanged("GN");
                                                        }
                                                        else if (templateGroup == "CP")
                                                        {
                                                            foreach (string tag in tags)
                                                            {
                                                                CP.Texts.AddRow(tag.Trim());
                                                            }
                                                            CPIsFocused = true;
                                                            NotifyPropertyChanged("CP");
                                                        }
                                                        else
                                                        {
                                                            // Any other group value inserts nothing and reports
                                                            // the configured TYPE.
                                                            ShowMessage("The configured TYPE for template " + vm.Title + " is " + templateGroup + ".  The TYPE value must be VI, CP, or GN.", "Invalid Template Type");
                                                        }
                                                    }
                                                }

                                            };
                    // ShowDialog blocks until the dialog closes, so CloseCallback runs before this
                    // command returns.
                    dlg.ShowDialog();

                }
                    ,
                    (cp) => true);
            }
        }
        public ICommand AddTreatmentCommand
        {
            get
            {
                // Opens a treatment picker for the current Problem. The returned records are
                // stamped with the problem, visit, provider and host date before they are sorted
                // into the list to persist.
                return GetCommand("AddTreatmentCommand", (cp) =>
                {
                    var vm = new TreatmentSelectViewModel()
                    {
                        Title = "Treatment/Regimen",
                        Problem = Problem
                    };
                    var dlg = new TreatmentSelectView() { Context = vm };
                    vm.CloseCallback = (cr) =>
                        {
                            dlg.Close();
                            if (cr != null)
                            {
                                // This local shadows the SelectedTreatments property, which is why
                                // the later assignment uses this.SelectedTreatments.
                                List<TreatmentRecord> SelectedTreatments = new List<TreatmentRecord>();
                                foreach (TreatmentRecord tr in cr)
                                {   
                                    tr.ProblemIEN = Problem.IEN;
                                    tr.VisitIEN = Encounter.IEN;
                                    tr.ProviderIEN = Encounter.ProviderIEN;
                                    tr.EnteredDate = Session.HostDateTime;
                                    // A selected record is kept. An unselected record that already
                                    // has an IEN is marked for deletion and kept. An unselected
                                    // record with IEN 0 was never stored, so it is dropped.
                                    if (tr.IsSelected)
                                    {
                                        SelectedTreatments.Add(tr);
                                    }
                                    if (!tr.IsSelected && tr.IEN!=0)
                                    {
                                        tr.Delete = true;
                                        SelectedTreatments.Add(tr);
                                    }
                                    // A selected record that carries a Delete flag has the flag
                                    // cleared and is kept, so ProcessTreatments does not delete
                                    // it.
                                    if (tr.Delete && tr.IsSelected)
                                    {
                                        tr.Delete = false;
                                        SelectedTreatments.Add(tr);
                                    }
                                }
                                // Persisting, assigning and reloading happen only when something
                                // needs saving. The assignment to this.SelectedTreatments writes
                                // into the current Problem before LoadProblem replaces it.
                                if (SelectedTreatments.Count > 0)
                                {
                                    ProcessTreatments(ref SelectedTreatments);
                                    this.SelectedTreatments = SelectedTreatments;
                                    PVM.SelectedTreatments = SelectedTreatments;
                                    Problem = PVM.MVM.LoadProblem(Problem);
                                }
                                // Both details are rebuilt even when nothing was persisted. The
                                // setters raise the notifications that refresh the bound text.
                                TreatmentDetail = GetTreatmentDetail();
                                EducationDetail = GetEducationDetail();
                            }

                        };
                    dlg.ShowDialog();

                }
                    ,
                    (cp) => true);
            }
        }
        /// <summary>
        /// Deletes records marked Delete or lacking a SNOMEDDesc, both in the repository and from
        /// the list. It then adds selected records with IEN 0 to the repository. The list is
        /// changed in place, so the caller sees the trimmed list.
        /// </summary>
        private  void ProcessTreatments(ref List<TreatmentRecord> treatmentRecords)
        {
            int cnt = 0;
            // The index advances only when nothing is removed, because Remove shifts the next item
            // into the current position. For [A marked Delete, B new and selected, C with IEN 5],
            // A is deleted and removed, B is then added, and C is left unchanged.
            while (cnt < treatmentRecords.Count)
            {
                    if (treatmentRecords[cnt].Delete || String.IsNullOrEmpty(treatmentRecords[cnt].SNOMEDDesc))
                    {
                    Model.Repository.ProblemRepos.DeleteTreatment(treatmentRecords[cnt]);
                    treatmentRecords.Remove(treatmentRecords[cnt]);
                    
                }
                else
                {
                    cnt++;
                }
            }
            foreach (TreatmentRecord tr in treatmentRecords)
            {
                if (tr.IsSelected && tr.IEN == 0)
                {
                    Model.Repository.ProblemRepos.AddTreatment(tr);
                }
            }
        }
        /// <summary>
        /// Reads and writes only Problem.ReadinessToLearn.Term. The setter raises EducationDetail
        /// because the readiness row is part of that text.
        /// </summary>
        public string ReadinessString
        {
            get 
            { 
                return Problem.ReadinessToLearn.Term; 
            }
            set 
            {
                Problem.ReadinessToLearn.Term = value; 
                NotifyPropertyChanged("EducationDetail"); 
            } 
        }
        /// <summary>
        /// Stored on Problem. A change refreshes EducationDetail, which shows it as the
        /// Comprehension Level row.
        /// </summary>
        public string ComprehensionLevel
        {
            get 
            { 
                return Problem.ComprehensionLevel; 
            } 
            set 
            { 
                Problem.ComprehensionLevel = value; 
                NotifyPropertyChanged("EducationDetail"); 
            } 
        }
        /// <summary>
        /// Stored on Problem in minutes. A value of zero or less is omitted from EducationDetail.
        /// </summary>
        public int EducationDuration
        {
            get
            {
                return Problem.EducationDuration;
            }
            set
            {
                Problem.EducationDuration = value;
                NotifyPropertyChanged("EducationDetail");
            }
        }
        /// <summary>
        /// Defaults to true and raises its own notification.
        /// </summary>
        bool _isSelected = true;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// Set just before CloseCallback runs, in both CloseCommand and a completed SaveCommand.
        /// </summary>
        public bool IsClosing { get; private set; }

        /// <summary>
        /// Closes without saving and passes null, so the receiver gets no Problem.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand(
                    "CloseCommand",
                    (_) =>
                        {
                            IsClosing = true;
                            if (CloseCallback != null)
                                CloseCallback(null);
                        },
                    (_) => true
                    );
            }
        }
        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand", 
                    (_) =>
                        {
                            // Without a CloseCallback the whole save is skipped, including the
                            // repository writes.
                            if (this.CloseCallback != null)
                            {
                                // The saves run in this order. Each reloads Problem, and each
                                // trims its own text first, so the checks below see trimmed
                                // values.
                                SaveVI();
                                SaveCP();
                                SaveGN();
                                SaveOB();
                        
                            // Each non-empty text queues an unsigned item under its registered
                            // type. The key is the problem IEN and the instruction IEN joined by
                            // "|", for example "42|17". An instruction created by its Save method
                            // already carries its new IEN here.
                            if (!String.IsNullOrEmpty(VI.Texts.Value))
                            {
                                ESig.Add(835, PVM.Problem.IEN + "|" + VI.IEN, VI.Texts.Value.MaxStr(80), " Visit Instructions", TxSignState.TxsUnsigned);
                            }
                            if (!String.IsNullOrEmpty(OB.Texts.Value))
                            {
                                ESig.Add(838, PVM.Problem.IEN + "|" + OB.IEN, OB.Texts.Value.MaxStr(80), " OB Notes", TxSignState.TxsUnsigned);
                            }
                            if (!String.IsNullOrEmpty(GN.Texts.Value))
                            {
                                ESig.Add(836, PVM.Problem.IEN + "|" + GN.IEN, GN.Texts.Value.MaxStr(80), " Goal Notes", TxSignState.TxsUnsigned);
                            }
                            if (!String.IsNullOrEmpty(CP.Texts.Value))
                            {
                                ESig.Add(837, PVM.Problem.IEN + "|" + CP.IEN, CP.Texts.Value.MaxStr(80), " Care Plans", TxSignState.TxsUnsigned);
                            }
                            // Review opens only when some trimmed text differs from its
                            // constructor snapshot. Otherwise the dialog closes without review.
                            if ((VI.Texts.Value.Trim() != _savedVI)
                                ||
                                (OB.Texts.Value.Trim() != _savedOB)
                                ||
                                (GN.Texts.Value.Trim() != _savedGN)
                                ||
                                (CP.Texts.Value.Trim() != _savedCP)
                                )
                            {
                                // When Review returns false, the four queued keys are removed and
                                // the dialog stays open. The repository writes and rollback
                                // snapshots made by the Save methods are not undone here.
                                if (!ESig.Review(false))
                                {
                                    //delete entries
                                    ESig.Remove(835, PVM.Problem.IEN + "|" + VI.IEN);
                                    ESig.Remove(838, PVM.Problem.IEN + "|" + OB.IEN);
                                    ESig.Remove(836, PVM.Problem.IEN + "|" + GN.IEN);
                                    ESig.Remove(837, PVM.Problem.IEN + "|" + CP.IEN);
                                    return;
                                }
                            }
                                IsClosing = true;
                                CloseCallback(Problem);
                            }
                        },
                        (_) => VI.Texts.Value.Trim().Length > 0 
                            || OB.Texts.Value.Trim().Length > 0
                            || GN.Texts.Value.Trim().Length > 0 
                            || CP.Texts.Value.Trim().Length >0
                            || SelectedTreatments.Count > 0
                            || HasEducations
                            );
            }
        }

        /// <summary>
        /// Trims the text in place and does nothing for an empty text. Otherwise it stamps the
        /// visit, provider, site and patient and calls AddVisitInstruction for both new and
        /// existing instructions.
        /// </summary>
        public void SaveVI()
        { 
            VI.Texts.Value = VI.Texts.Value.Trim();             
            if (VI.Texts.Value.Length == 0)
                return;

            // Marks the problem as needing an update before the repository call, even if that call
            // later fails.
            MainViewModel.AppendToUpdateDictionary(PVM.Problem.IEN);
            VI.VisitIEN = Encounter.IEN;
            VI.ProblemIEN = Problem.IEN;
            VI.ProviderIEN = Provider.Handle;
            VI.EnteredDate = Session.HostDateTime;
            VI.VisitDate = Problem.Visit.ResolvedVisitDate;
            VI.Facility = Site.FacilityID;
            VI.Location = Encounter.LocationName;
            VI.ProviderName = Provider.Name;
            VI.PatientIEN = Patient.Handle;
            VI.IsSelected = true;

            // A null or false StatusOk shows the message and code and returns before any snapshot
            // or refresh.
            OperationResult added = Model.Repository.ProblemRepos.AddVisitInstruction(VI);
            if (added.StatusOk == null || !added.StatusOk.Value)
            {
                ShowMessage(added.Message + " Code: " + added.Code, "AddVisitInstruction error");
                return;
            }
            // IEN 0 means this save created the instruction, and the returned Code becomes its
            // IEN.
            if (VI.IEN == 0)
            {
                try
                {
                    VI.IEN = added.Code;
                    // The snapshot copy has line breaks replaced by spaces. The rollback message
                    // keeps the unchanged text.
                    VisitInstruction oldVi = VI.Clone();
                    oldVi.IEN = VI.IEN;
                    oldVi.Texts.Value = VI.Texts.Value.Replace("\r\n", " ");

                    RPCActionSnapShot RPCa = new RPCActionSnapShot(PVM, null, oldVi, RPCAction.Add, "Created a visit instruction."
                        , "Rolling back will delete the following Instruction--> " + VI.Texts.Value
                        , IPLType.VisitInstruction, IPLType.InstructionText, InstructionType.VisitIns, "", VI.IEN) { IsSelected = true };
                    // This Add snapshot carries the new IEN, so a rollback can delete the created
                    // instruction.
                    PVM.ChangeManager.RegisterRPCAction(RPCa);

                    // The new instruction goes to the front of PVM's list, so it is the first item
                    // that later updates compare against.
                    if (VI.Texts.Value != "" && PVM.VisitInstructions != null)
                        PVM.VisitInstructions.Insert(0, VI);
                }
                catch (Exception ex)
                { 
                    ShowMessage(ex.Message + "\r\n\r\n" + ex.StackTrace, "SaveVI Create error"); 
                }
            }
            else
            {
                try
                {
                    // With PVM's list empty there is no earlier text to restore, so the Original
                    // text is reset to the current text before the rollback message is built.
                    if (PVM.VisitInstructions != null && PVM.VisitInstructions.Count == 0)
                    {
                        OriginalVisitText = VI.Texts.Value;
                    }
                    VisitInstruction newVi = VI.Clone();
                    newVi.Texts.Value = VI.Texts.Value;
                    string oldTxt = OriginalVisitText.Replace("\r\n", " ");
                    // An empty old text is shown as "<empty string>" in the rollback message.
                    // NewIEN identifies the record to restore.
                    RPCActionSnapShot RPCa = new RPCActionSnapShot(PVM, null, newVi, RPCAction.Update, "Changed a Visit instruction."
                        , "Rolling back will restore the instruction--> " + (oldTxt == "" ? "<empty string>" : oldTxt)
                        , IPLType.VisitInstruction, IPLType.InstructionText, InstructionType.VisitIns, oldTxt, 0) { NewIEN = VI.IEN, IsSelected = true };
                    PVM.ChangeManager.RegisterRPCAction(RPCa);
                    if (PVM.VisitInstructions != null)
                    {
                        if (PVM.VisitInstructions.Count > 0)
                        {
                            // Only the first list item is compared. A matching IEN gets its text
                            // overwritten, and any other non-empty text is appended as a clone.
                            if (PVM.VisitInstructions.FirstOrDefault().IEN == VI.IEN)
                            {
                                //update existing record's text
                                PVM.VisitInstructions.FirstOrDefault().Texts.Value = newVi.Texts.Value;
                            }
                            else if (VI.Texts.Value != "")
                            {
                                PVM.VisitInstructions.Add(newVi);
                            }
                        }
                        else if (VI.Texts.Value != "")
                        {
                            PVM.VisitInstructions.Add(newVi);
                        }
                    }
                }
                catch (Exception ex)
                { 
                    ShowMessage(ex.Message + "\r\n\r\n" + ex.StackTrace, "SaveVI Update error"); 
                }
            }
            try
            {
                // The reload and repopulate run after both branches. A failure is reported as a
                // refresh error and does not undo the save.
                Problem = PVM.MVM.LoadProblem(Problem);
                PVM.RePopulateCVGs();
            }
            catch (Exception ex)
            { 
                ShowMessage(ex.Message + "\r\n\r\n" + ex.StackTrace, "SaveVI refresh signed status error"); 
            }
        }

        /// <summary>
        /// Trims the text and does nothing when it is empty. Otherwise it stamps the goal note with
        /// the problem, provider and host time, and then takes one of three paths: new, unsigned
        /// existing or signed existing.
        /// </summary>
        public void SaveGN()
        {            
            GN.Texts.Value = GN.Texts.Value.Trim(); 
            
            if (GN.Texts.Value.Length == 0)
                return;

            MainViewModel.AppendToUpdateDictionary(PVM.Problem.IEN);
            GN.ProblemIEN = Problem.IEN;
            GN.ProviderIEN = Provider.Handle;
            GN.PatientIEN = Patient.Handle;
            GN.EnteredDate = Session.HostDateTime;
            GN.Event = Session.HostDateTime;
            GN.EnteredByIEN = Provider.Handle;
            GN.Author = Provider.Name;
            GN.IType = InstructionType.GoalNote;

            // Keep a copy of the pre-editted text
            if (PVM != null && PVM.GoalNotes != null && PVM.GoalNotes.Count == 0)
            {
                OriginalGoalNoteText = GN.Texts.Value;
            }

            // A new goal note is created through AddCarePlan, with IType marking it as a goal
            // note. A failed result leaves IEN 0 and records no snapshot, but the reload at the
            // end still runs.
            if (GN.IEN == 0)
            {
                OperationResult added = Model.Repository.ProblemRepos.AddCarePlan(GN);
                if (added.StatusOk != null && added.StatusOk.Value)
                {
                    GN.IEN = added.Code;
                    PlanningInstruction cp = new PlanningInstruction();
                    cp.IEN = added.Code;
                    PlanningInstruction oldCP = GN.Clone();
                    oldCP.IEN = added.Code;
                    oldCP.Texts.Value = GN.Texts.Value.Replace("\r\n", " ");
                    RPCActionSnapShot RPCa = new RPCActionSnapShot(PVM, null, oldCP, RPCAction.Add, "Created a goal note." 
                        , "Rolling back will delete the following goal note --> " + GN.Texts.Value
                        , IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.GoalNote, "", added.Code) { IsSelected = true };
                    // The Add snapshot uses the returned Code, and the note is inserted at the
                    // front of PVM.GoalNotes.
                    PVM.ChangeManager.RegisterRPCAction(RPCa);
                    if (GN.Texts.Value != "" && PVM.GoalNotes != null)
                        PVM.GoalNotes.Insert(0, GN);
                }
            }
            else if (!GN.IsSigned)
            {
                // An unsigned existing note is written again through AddCarePlan. On success an
                // Update snapshot restores OriginalGoalNoteText with line breaks replaced by
                // spaces.
                OperationResult added = Model.Repository.ProblemRepos.AddCarePlan(GN);
                if (added.StatusOk != null && added.StatusOk.Value)
                {
                    PlanningInstruction newGN = GN.Clone();
                    newGN.Texts.Value = GN.Texts.Value;
                    string oldTxt = OriginalGoalNoteText.Replace("\r\n", " ");
                    RPCActionSnapShot RPCa = new RPCActionSnapShot(PVM, null, newGN, RPCAction.Update, "Changed a goal note." 
                        , "Rolling back will restore the goal note --> " + (oldTxt == "" ? "<empty string>" : oldTxt)
                        , IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.GoalNote, oldTxt, 0) { NewIEN = GN.IEN, IsSelected = true };
                    PVM.ChangeManager.RegisterRPCAction(RPCa);
                    if (PVM.GoalNotes != null)
                    {
                        if (PVM.GoalNotes.Count > 0)
                        {
                            // As in SaveVI, only the first goal note is matched by IEN. It is
                            // either updated in place, or a non-empty text is appended as a clone.
                            if (PVM.GoalNotes.FirstOrDefault().IEN == GN.IEN)
                            {
                                //update existing record's text
                                PVM.GoalNotes.FirstOrDefault().Texts.Value = newGN.Texts.Value;
                            }
                            else if (GN.Texts.Value != "")
                            {
                                PVM.GoalNotes.Add(newGN);
                            }
                        }
                        else if (GN.Texts.Value != "")
                        {
                            PVM.GoalNotes.Add(newGN);
                        }
                    }
                }
            }
            else if (GN.IsSigned)
            {

                // A signed note is not edited. A new instruction with IEN 0 is built to replace
                // it. EnteredDate keeps only the date part, while Event keeps the full host time.
                // The nested Texts initializer sets Value on the Texts object the constructor
                // created.
                NewPlanningInstruction = new PlanningInstruction
                                    {

                                        IEN = 0,
                                        ProblemIEN = PVM.Problem.IEN,
                                        PatientIEN = Patient.Handle,
                                        ProviderIEN = Provider.Handle,
                                        EnteredDate = Session.HostDateTime.Date,
                                        EnteredByIEN = Provider.Handle,
                                        Author = Provider.Name,
                                        IType = InstructionType.GoalNote,
                                        Event = Session.HostDateTime,
                                        Texts = { Value = GN.Texts.Value }
                                    };

                OldIEN = GN.IEN;
                // The old record is cloned with the original text so the Replace rollback can
                // recreate it.
                OldPlanningInstruction = GN.Clone();
                OldPlanningInstruction.Texts.Value = OriginalGoalNoteText;
 
                // On success GN takes the replacement's IEN, so a later save treats it as the new
                // record.
                OperationResult added = Model.Repository.ProblemRepos.ReplaceCarePlan(NewPlanningInstruction, GN.IEN);
                if (added.StatusOk != null && added.StatusOk.Value)
                {
                    NewPlanningInstruction.IEN = added.Code;
                    NewIEN = added.Code;

                    // cp and newCP refer to the same object as NewPlanningInstruction. Replacing
                    // line breaks here therefore also changes NewPlanningInstruction's own text.
                    PlanningInstruction cp = NewPlanningInstruction;
                    GN.IEN = added.Code;
                    cp.IEN = added.Code;

                    PlanningInstruction newCP = NewPlanningInstruction;
                    newCP.IEN = added.Code;
                    newCP.Texts.Value = NewPlanningInstruction.Texts.Value.Replace("\r\n", " ");

                    RPCActionSnapShot RPCa = new RPCActionSnapShot(PVM, null, newCP,
                                                    RPCAction.Replace,
                                                    "Replaced a care planning instruction."
                                                       , "Rolling back will recover the previous goal note--> " + OriginalGoalNoteText
                                                       , IPLType.PlanningInstruction,
                                                       IPLType.InstructionText,
                                                       InstructionType.GoalNote,
                                                       NewPlanningInstruction.Texts.Value,
                                                       added.Code
                                                       ) { OldIEN = OldIEN, NewIEN = NewIEN, OldPlanningInstruction = OldPlanningInstruction, IsSelected=true};
                    // The old instruction is re-stamped with the current problem, patient,
                    // provider and host time, keeping the original text, before the snapshot is
                    // registered.
                    RPCa.OldPlanningInstruction.Texts.Value = OriginalGoalNoteText;
                    RPCa.OldPlanningInstruction.ProblemIEN = PVM.Problem.IEN;
                    RPCa.OldPlanningInstruction.PatientIEN = Patient.Handle;
                    RPCa.OldPlanningInstruction.ProviderIEN = Provider.Handle;
                    RPCa.OldPlanningInstruction.EnteredDate = Session.HostDateTime.Date;
                    RPCa.OldPlanningInstruction.EnteredByIEN = Provider.Handle;
                    RPCa.OldPlanningInstruction.Author = Provider.Name;
                    RPCa.OldPlanningInstruction.IType = InstructionType.GoalNote;
                    RPCa.OldPlanningInstruction.Event = Session.HostDateTime;

                    PVM.ChangeManager.RegisterRPCAction(RPCa);

                }
            }

            // This reload has no catch. An exception here leaves SaveGN and propagates out of
            // SaveCommand before the signature steps.
            Problem = PVM.MVM.LoadProblem(Problem);
            PVM.RePopulateCVGs();
        }

        /// <summary>
        /// Same flow as SaveGN but with InstructionType.CarePlan and PVM.CarePlans. New and
        /// unsigned notes are written with AddCarePlan, and signed notes are replaced with
        /// ReplaceCarePlan.
        /// </summary>
        public void SaveCP()
        {
            CP.Texts.Value = CP.Texts.Value.Trim(); 
            
            if (CP.Texts.Value.Length == 0)
                return;

            MainViewModel.AppendToUpdateDictionary(PVM.Problem.IEN);
            CP.ProblemIEN = Problem.IEN;
            CP.ProviderIEN = Provider.Handle;
            CP.PatientIEN = Patient.Handle;
            CP.EnteredDate = Session.HostDateTime;
            CP.Event = Session.HostDateTime;
            CP.EnteredByIEN = Provider.Handle;
            CP.Author = Provider.Name;
            CP.IType = InstructionType.CarePlan;

            // Keep a copy of the pre-editted text
            if (PVM != null && PVM.CarePlans != null && PVM.CarePlans.Count == 0)
            {
                OriginalCarePlanText = CP.Texts.Value;
            }

            if (CP.IEN == 0)
            {
                OperationResult added = Model.Repository.ProblemRepos.AddCarePlan(CP);

                // This branch also checks for a null result before reading StatusOk.
                if (added != null && added.StatusOk != null && added.StatusOk.Value)
                {
                    CP.IEN = added.Code;
                    PlanningInstruction pl = new PlanningInstruction();
                    pl.IEN = added.Code;
                    PlanningInstruction oldPl = CP.Clone();
                    oldPl.IEN = added.Code;
                    oldPl.Texts.Value = CP.Texts.Value;
                    RPCActionSnapShot RPCa = new RPCActionSnapShot(PVM, null, oldPl, RPCAction.Add, "Created a care planning instruction."
                        , "Rolling back will delete the following care planning instruction--> " + CP.Texts.Value
                        , IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.CarePlan, "", added.Code) { IsSelected = true };
                    PVM.ChangeManager.RegisterRPCAction(RPCa);
                    if (CP.Texts.Value != "" && PVM.CarePlans != null)
                        PVM.CarePlans.Insert(0, CP);
                }
            }
            else if (!CP.IsSigned)
            {
                OperationResult added = Model.Repository.ProblemRepos.AddCarePlan(CP);
                if (added.StatusOk != null && added.StatusOk.Value)
                {
                    PlanningInstruction newCP = CP.Clone();
                    newCP.Texts.Value = CP.Texts.Value;
                    // The old text for the rollback message is built with line breaks removed.
                    string oldTxt = OriginalCarePlanText.Replace("\r\n", "");
                    RPCActionSnapShot RPCa = new RPCActionSnapShot(PVM, null, newCP, RPCAction.Update, "Changed a care planning instruction." 
                        , "Rolling back will restore the care planning instruction--> " + (oldTxt == "" ? "<empty string>" : oldTxt)
                        , IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.CarePlan, oldTxt, 0) { NewIEN = CP.IEN, IsSelected =true };
                    PVM.ChangeManager.RegisterRPCAction(RPCa);
                    if (PVM.CarePlans != null)
                    {
                        if (PVM.CarePlans.Count > 0)
                        {
                            if (PVM.CarePlans.FirstOrDefault().IEN == CP.IEN)
                            {
                                //update existing record's text
                                PVM.CarePlans.FirstOrDefault().Texts.Value = newCP.Texts.Value;
                            }
                            else if (CP.Texts.Value != "")
                            {
                                PVM.CarePlans.Add(newCP);
                            }
                        }
                        else if (CP.Texts.Value != "")
                        {
                            PVM.CarePlans.Add(newCP);
                        }
                    }
                }
            }
            else if (CP.IsSigned)
            {
                // The signed care plan is replaced by a new record with IEN 0. EnteredDate keeps
                // only the date part and Event keeps the full host time.
                NewPlanningInstruction = new PlanningInstruction
                {
                    IEN = 0,
                    ProblemIEN = PVM.Problem.IEN,
                    PatientIEN = Patient.Handle,
                    ProviderIEN = Provider.Handle,
                    EnteredDate = Session.HostDateTime.Date,
                    EnteredByIEN = Provider.Handle,
                    Author = Provider.Name,
                    IType = InstructionType.CarePlan,
                    Event = Session.HostDateTime,
                    Texts = { Value = CP.Texts.Value }
                };


                OldIEN = CP.IEN;
                OldPlanningInstruction = CP.Clone();
                OldPlanningInstruction.Texts.Value = OriginalCarePlanText;

                OperationResult added = Model.Repository.ProblemRepos.ReplaceCarePlan(NewPlanningInstruction, CP.IEN);
                if (added.StatusOk != null && added.StatusOk.Value)
                {
                    NewPlanningInstruction.IEN = added.Code;
                    NewIEN = added.Code;
                    // As in SaveGN, cp and newCP are the same object as NewPlanningInstruction, so
                    // the line-break replacement below changes its text as well.
                    PlanningInstruction cp = NewPlanningInstruction;
                    CP.IEN = added.Code;
                    cp.IEN = added.Code;

                    PlanningInstruction newCP = NewPlanningInstruction;
                    newCP.IEN = added.Code;
                    newCP.Texts.Value = NewPlanningInstruction.Texts.Value.Replace("\r\n", " ");

                    RPCActionSnapShot RPCa = new RPCActionSnapShot(PVM, null, newCP,
                                                    RPCAction.Replace,
                                                    "Replaced a care planning instruction."
                                                       , "Rolling back will recover the previous care planning instruction--> " + OriginalCarePlanText
                                                       , IPLType.PlanningInstruction,
                                                       IPLType.InstructionText,
                                                       InstructionType.CarePlan,
                                                       NewPlanningInstruction.Texts.Value,
                                                       added.Code
                                                       ) { OldIEN = OldIEN, NewIEN = NewIEN, OldPlanningInstruction = OldPlanningInstruction, IsSelected = true };
                    // The old instruction keeps OriginalCarePlanText but takes the current
                    // problem, patient, provider and time before the snapshot is registered.
                    RPCa.OldPlanningInstruction.Texts.Value = OriginalCarePlanText;
                    RPCa.OldPlanningInstruction.ProblemIEN = PVM.Problem.IEN;
                    RPCa.OldPlanningInstruction.PatientIEN = Patient.Handle;
                    RPCa.OldPlanningInstruction.ProviderIEN = Provider.Handle;
                    RPCa.OldPlanningInstruction.EnteredDate = Session.HostDateTime.Date;
                    RPCa.OldPlanningInstruction.EnteredByIEN = Provider.Handle;
                    RPCa.OldPlanningInstruction.Author = Provider.Name;
                    RPCa.OldPlanningInstruction.IType = InstructionType.CarePlan;
                    RPCa.OldPlanningInstruction.Event = Session.HostDateTime;

                    PVM.ChangeManager.RegisterRPCAction(RPCa);
                }
            }

            // No catch surrounds this reload, so an exception propagates to the caller.
            Problem = PVM.MVM.LoadProblem(Problem);
            PVM.RePopulateCVGs();
        }

        /// <summary>
        /// Mirrors SaveVI for the OB note. It calls AddOBNote for both new and existing notes,
        /// records snapshots typed as OBNote and updates PVM.OBNotes.
        /// </summary>
        public void SaveOB()
        {
            OB.Texts.Value = OB.Texts.Value.Trim();
            if (OB.Texts.Value.Length == 0)
                return;

            MainViewModel.AppendToUpdateDictionary(PVM.Problem.IEN);
            OB.VisitIEN = Encounter.IEN;
            OB.ProblemIEN = Problem.IEN;
            OB.ProviderIEN = Provider.Handle;
            OB.EnteredDate = Session.HostDateTime;
            OB.VisitDate = Problem.Visit.ResolvedVisitDate;
            OB.Facility = Site.FacilityID;
            OB.Location = Encounter.LocationName;
            OB.ProviderName = Provider.Name;
            OB.PatientIEN = Patient.Handle;
            OB.IsSelected = true;

            OperationResult added = Model.Repository.ProblemRepos.AddOBNote(OB);
            // A failed result shows the message and code and returns before any snapshot or
            // refresh.
            if (added.StatusOk == null || !added.StatusOk.Value)
            {
                ShowMessage(added.Message + " Code: " + added.Code, "AddOBNote error");
                return;
            }
            if (OB.IEN == 0)
            {
                try
                {
                    // The returned Code becomes the IEN of the newly created note, and the
                    // snapshot copy has line breaks replaced by spaces.
                    OB.IEN = added.Code;
                    VisitInstruction oldOB = OB.Clone();
                    oldOB.IEN = OB.IEN;
                    oldOB.Texts.Value = OB.Texts.Value.Replace("\r\n", " ");

                    RPCActionSnapShot RPCa = new RPCActionSnapShot(PVM, null, oldOB, RPCAction.Add, "Created a OB Note."
                        , "Rolling back will delete the following OB Note--> " + OB.Texts.Value
                        , IPLType.OBNote, IPLType.InstructionText, InstructionType.OBNote, "", OB.IEN) { IsSelected = true };
                    PVM.ChangeManager.RegisterRPCAction(RPCa);
                    if (OB.Texts.Value != "" && PVM.OBNotes != null)
                        PVM.OBNotes.Insert(0, OB);
                }
                catch (Exception ex)
                { ShowMessage(ex.Message + "\r\n\r\n" + ex.StackTrace, "SaveOB Create error"); }
            }
            else
            {
                try
                {
                    // When PVM has no OB notes, the current text becomes the text a rollback would
                    // restore.
                    if (PVM.OBNotes != null && PVM.OBNotes.Count == 0)
                    {
                        OriginalOBNoteText = OB.Texts.Value;
                    }
                    VisitInstruction newOB = OB.Clone();
                    newOB.Texts.Value = OB.Texts.Value;
                    string oldTxt = OriginalOBNoteText.Replace("\r\n", " ");
                    RPCActionSnapShot RPCa = new RPCActionSnapShot(PVM, null, newOB, RPCAction.Update, "Changed a OB Note."
                        , "Rolling back will restore the OB Note--> " + (oldTxt == "" ? "<empty string>" : oldTxt)
                        , IPLType.OBNote, IPLType.InstructionText, InstructionType.OBNote, oldTxt, 0) { NewIEN = OB.IEN, IsSelected = true };
                    PVM.ChangeManager.RegisterRPCAction(RPCa);
                    if (PVM.OBNotes != null)   
                    {
                        if (PVM.OBNotes.Count > 0)
                        {
                            // Only the first OB note is compared by IEN. It is updated in place,
                            // or a non-empty text is appended as a clone.
                            if (PVM.OBNotes.FirstOrDefault().IEN == OB.IEN)
                            {
                                //update existing record's text
                                PVM.OBNotes.FirstOrDefault().Texts.Value = newOB.Texts.Value;
                            }
                            else if (OB.Texts.Value != "")
                            {
                                PVM.OBNotes.Add(newOB);
                            }
                        }
                        else if (OB.Texts.Value != "")
                        {
                            PVM.OBNotes.Add(newOB);
                        }
                    }
                }
                catch (Exception ex)
                { 
                    ShowMessage(ex.Message + "\r\n\r\n" + ex.StackTrace, "SaveOB Update error"); 
                }
            }
            try
            {
                // Errors during the reload are reported as a refresh error, and the save already
                // made remains.
                Problem = PVM.MVM.LoadProblem(Problem);
                PVM.RePopulateCVGs();
            }
            catch (Exception ex)
            { 
                ShowMessage(ex.Message + "\r\n\r\n" + ex.StackTrace, "SaveOB refresh signed status error"); 
            }
        }
        #endregion
    }
}
