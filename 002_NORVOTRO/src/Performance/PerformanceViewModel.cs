/*
 * Drives the profiling screen. It discovers every ProfileStrategy subclass by reflection, pairs
 * each with a Profile, and runs them all when RunProfilesCommand fires. The patient IENs come
 * either from paging the server's patient list or from a comma-separated string the user types.
 * Each strategy writes its timings into its profile, and the profile is then told to refresh its
 * statistics; ExportResultsCommand later writes every profile to a CSV file. The run is
 * synchronous on the calling thread, so status text is repainted through Application.DoEvents.
 */
using NORVOTRO.Performance;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Threading;
using Application = System.Windows.Forms.Application;

namespace NORVOTRO.Performance
{
    public class PerformanceViewModel : ViewModelBase
    {
        /// <summary>
        /// Given to any profile whose Strategy is null when a run starts; it is the first strategy
        /// in DisplayName order.
        /// </summary>
        ProfileStrategy _defaultStrategy;
        string _exportPath;
        /// <summary>
        /// True takes the IENs from PatientIterator; false parses them from PatientIENs.
        /// </summary>
        bool _iteratePatientIENs = true;
        string _patientIENs;
        /// <summary>
        /// Number of IENs requested from PatientIterator; the setter keeps it between 1 and 99999.
        /// </summary>
        int _patientIterationCount = 10;
        ObservableCollection<Profile> _profiles = new ObservableCollection<Profile>();
        /// <summary>
        /// How many times every strategy samples each patient.
        /// </summary>
        int _sampleCount = 3;
        string _statusText;
        /// <summary>
        /// Passed to each strategy's Execute as its rpcLatency argument.
        /// </summary>
        int _latencyMs = 0;
        /// <summary>
        /// Every type other than ProfileStrategy that is assignable to it is created with
        /// Activator.CreateInstance, so each one needs a public parameterless constructor and must
        /// not be abstract. Profiles are named in sorted order: with three strategies, the first by
        /// DisplayName gets Test1 and the last gets Test3. If there is no subclass, Strategies[0]
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public PerformanceViewModel()
        {
            // Get all ProfileStrategy types
            var strategyTypes = from x in Assembly.GetExecutingAssembly().GetTypes()
                                where (x != typeof(ProfileStrategy)) && typeof(ProfileStrategy).IsAssignableFrom(x)
                                select x;

            // Create test strategies
            Strategies = new List<ProfileStrategy>();
            Strategies.AddRange(from x in strategyTypes
                                select (ProfileStrategy)Activator.CreateInstance(x)
                                into y
                                orderby y.DisplayName
                                select y);

            // Create one profile for each strategy
            _defaultStrategy = Strategies[0];
            var testIndex = 1;
            foreach (var s in Strategies)
            {
                Profiles.Add(new Profile()
                {
                    Name = string.Format("Test{0}", testIndex++),
                    Strategy = s
                });
            }
        }

        public string ExportPath
        {
            get
            {
                return _exportPath;
            }

            set
            {
                _exportPath = value;
                NotifyPropertyChanged(nameof(ExportPath));
            }
        }

        public ICommand ExportResultsCommand
        {
            get
            {
                // Cancelling the dialog writes nothing. The header comes from the first profile
                // only, so its IEN columns follow that profile's data points; each profile then
                // adds one row.
                return GetCommand(nameof(ExportResultsCommand), () =>
                {
                    var dialog = new System.Windows.Forms.SaveFileDialog
                    {
                        Filter = "CSV|*.csv"
                    };

                    var result = dialog.ShowDialog();

                    if (result != System.Windows.Forms.DialogResult.OK)
                        return;

                    ExportPath = dialog.FileName;
                    var sb = new System.Text.StringBuilder();

                    sb.AppendLine(Profiles[0].GetCsvHeader());

                    foreach (var p in Profiles)
                    {
                        sb.AppendLine(p.GetCsvRowText());
                    }

                    

                    // Drops the line ending appended after the final row.
                    sb.Length = sb.Length - Environment.NewLine.Length;

                    var directory = Path.GetDirectoryName(ExportPath);

                    // Creates the target folder if it is missing; File.WriteAllText then replaces
                    // any existing file at that path.
                    if (!Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    File.WriteAllText(ExportPath, sb.ToString());
                }, () => true);
            }
        }

        public bool IteratePatientIENs
        {
            get
            {
                return _iteratePatientIENs;
            }

            set
            {
                _iteratePatientIENs = value;
                NotifyPropertyChanged(nameof(IteratePatientIENs));
            }
        }

        public string PatientIENs
        {
            get
            {
                return _patientIENs;
            }

            set
            {
                _patientIENs = value;
                NotifyPropertyChanged(nameof(PatientIENs));
            }
        }

        public int PatientIterationCount
        {
            get
            {
                return _patientIterationCount;
            }

            set
            {
                // Clamps the value: 0 becomes 1, and 150000 becomes 99999.
                if (value < 1) _patientIterationCount = 1;
                else if (value > 99999) _patientIterationCount = 99999;
                else _patientIterationCount = value;
                NotifyPropertyChanged(nameof(PatientIterationCount));
            }
        }
        public int LatencyMs
        {
            get
            {
                return _latencyMs;
            }

            set
            {
               
                    _latencyMs = value;
              
                
            }
        }

        public ObservableCollection<Profile> Profiles
        {
            get
            {
                return _profiles;
            }

            set
            {
                _profiles = value;
                NotifyPropertyChanged(nameof(Profiles));
            }
        }

        public ICommand RunProfilesCommand
        {
            get
            {
                return GetCommand(nameof(RunProfilesCommand), _runProfiles, () => true);
            }
        }

        public int SampleCount
        {
            get
            {
                return _sampleCount;
            }

            set
            {
                _sampleCount = value;
                NotifyPropertyChanged(nameof(SampleCount));
            }
        }

        public string StatusText
        {
            get
            {
                return _statusText;
            }

            set
            {
                _statusText = value;
                NotifyPropertyChanged(nameof(StatusText));
            }
        }

        public List<ProfileStrategy> Strategies { get; set; }

        /// <summary>
        /// Passed to each strategy as its progress callback; it runs through the current thread's
        /// dispatcher.
        /// </summary>
        void _updateStatus(string text)
        {
            Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                StatusText = text;
                Application.DoEvents(); // Required for the text to render
            }));
        }

        /// <summary>
        /// Runs every profile in order on the calling thread. The include-eye-related setting is
        /// saved first because strategies with ForceGetEyeRelated change it, and it is restored at
        /// the end.
        /// </summary>
        void _runProfiles()
        {
            // Get test IEN(s)
            int[] ienIterator; // Patient IENs to iterate through
            // Manual entry is split on commas. int.Parse accepts surrounding spaces; an empty box,
            // an empty entry such as "1,,2" or a non-number is reported in the status, nothing run.
            if (IteratePatientIENs) ienIterator = PatientIterator.GetIDs(PatientIterationCount).ToArray();
            else
            {
                try { ienIterator = (PatientIENs ?? "").Split(',').Select(x => int.Parse(x)).ToArray(); }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException) { StatusText = ex.Message; return; }
            }

            // Backup eye related value
            var eyeRelated = Model.Repository.ProblemRepos.GetIncludeEyeRelated();
            try
            {

            // Execute profile strategies
            foreach (var p in Profiles)
            {
                if (p.Strategy == null) p.Strategy = _defaultStrategy;
                // Clearing first means each run replaces a profile's earlier samples instead of
                // adding to them.
                p.DataPoints.Clear();
                p.Strategy.Execute(p, SampleCount, ienIterator, LatencyMs, _updateStatus);
                // The statistics are computed on read, so bindings see the new data only after
                // this call.
                p.NotifyStatsChanged();
                Application.DoEvents();
            }

            }
            finally
            {
            // Restore eye related
            Model.Repository.ProblemRepos.SetIncludeEyeRelated(eyeRelated ? "1" : "0");
            }

            // Finish up
            StatusText = "Profiling completed";
        }
    }
}
