/*
 * Backs the dialog that maps document symptom names with no local equivalent to local signs and
 * symptoms. It creates one translation per unmatched name and offers the local list with a "no
 * equivalent" choice first. Save is enabled only once every translation has a choice, sets
 * Accepted and closes through the caller's callback; Close leaves Accepted false.
 */
using sydeLor.Model;
using sydeLor.Model.Allergies;
using MSC.VC.Common.Extensions;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CDACommon.Extensions;

namespace sydeLor.ViewModel.Allergies
{
    public class SymptomTranslationPickerViewModel : ViewModelBase, ISaveCommandProvider, ICloseCommandProvider
    {
        private Action<bool> _closeCallback;

        private ObservableCollection<SignSymptom> _rpmsSymptoms;

        public SymptomTranslationPickerViewModel(IEnumerable<string> unmatchedSymptoms, IEnumerable<SignSymptom> rpmSymptoms, Action<bool> closeCallback)
        {
            // The callback is required because both Save and Close finish only by invoking it.
            _closeCallback = closeCallback ?? throw new ArgumentNullException(nameof(closeCallback));

            // The constructor refuses empty input on either side; both sequences are enumerated
            // more than once here.
            if (unmatchedSymptoms.Count() == 0)
                throw new ArgumentException("Must supply at least one symptom in need of translation.");

            if (rpmSymptoms.Count() == 0)
                throw new ArgumentException("Must supply at least one RPMS symptom to match to.");

            Translations = unmatchedSymptoms
                .Select(x => new SymptomTranslation { ForeignSymptom = x })
                .AsObservable();

            // Each translation's changes re-notify AllSymptomsTranslated, which SaveCommand
            // watches to re-check whether Save may run.
            foreach (SymptomTranslation t in Translations)
                t.PropertyChanged += T_PropertyChanged;

            RpmsSymptoms = rpmSymptoms.AsObservable();
            // The "no equivalent" entry sits at index 0; choosing it still sets RpmsSymptom, so
            // that symptom counts as translated.
            RpmsSymptoms.Insert(0, SignSymptom.NoEquivalent());
        }

        /// <summary>
        /// Read by the caller after the dialog closes; only SaveCommand sets it to true.
        /// </summary>
        public bool Accepted { get; private set; } = false;

        public bool AllSymptomsTranslated => Translations
                    .All(x => x.RpmsSymptom != null);

        public ICommand CloseCommand => GetCommand("CloseCommand", x => _closeCallback.Invoke(false), x => true);

        public ObservableCollection<SignSymptom> RpmsSymptoms
        {
            get
            {
                return _rpmsSymptoms;
            }
            set
            {
                _rpmsSymptoms = value;
                NotifyPropertyChanged("RpmsSymptoms");
            }
        }

        public ICommand SaveCommand => GetCommand("SaveCommand", x =>
                                              {
                                                  Accepted = true;
                                                  // Accepted is set before the callback closes the
                                                  // window, so the caller sees it once ShowDialog
                                                  // returns.
                                                  _closeCallback.Invoke(true);
                                              }, x => AllSymptomsTranslated, nameof(AllSymptomsTranslated));

        public ObservableCollection<SymptomTranslation> Translations { get; }

        private void T_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("AllSymptomsTranslated");
        }
    }
}
