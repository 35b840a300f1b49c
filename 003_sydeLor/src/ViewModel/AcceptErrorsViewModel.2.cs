/*
 * Backs a modal dialog that shows errors grouped by section. The constructor keeps the full list
 * and copies entries whose Section is exactly "Allergies", "Medications" or "Problems" into three
 * lists, raising a change notice after each fill so bindings re-read the lists and their Has
 * flags. Entries with any other section appear only in ErrorList. Execute builds the view model
 * and view and wires CloseCallback to close that view. It then shows the view modally over the
 * owner, and CloseCommand fires the callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using sydeLor.Model;
using sydeLor.Views;
using System.Linq;

namespace sydeLor.ViewModel
{
    public class AcceptErrorsViewModel : BaseViewModel, ICloseCommandProvider
    {
        public AcceptErrorsViewModel(ObservableCollection<AcceptErrorModel> errors)
        {
            AllergiesList = new ObservableCollection<AcceptErrorModel>();
            MedsList = new ObservableCollection<AcceptErrorModel>();
            ProblemsList = new ObservableCollection<AcceptErrorModel>();
            // Must be set before the ExtractList calls, which filter it; a null errors argument
            // makes Where throw ArgumentNullException there.
            ErrorList = errors;
            NotifyPropertyChanged("ErrorList");
            ExtractList(AllergiesList, "Allergies");
            NotifyPropertyChanged("AllergiesList");
            NotifyPropertyChanged("HasAllergies");
            ExtractList(MedsList, "Medications");
            NotifyPropertyChanged("MedsList");
            NotifyPropertyChanged("HasMeds");
            ExtractList(ProblemsList, "Problems");
            NotifyPropertyChanged("ProblemsList");
            NotifyPropertyChanged("HasProblems");
        }

        public ObservableCollection<AcceptErrorModel> AllergiesList { get; private set; }
        public Action<object> CloseCallback { get; set; }
        public ObservableCollection<AcceptErrorModel> ErrorList { get; private set; }
        public bool HasAllergies { get { return AllergiesList.Count > 0; } }
        public bool HasMeds { get { return MedsList.Count > 0; } }
        public bool HasProblems { get { return ProblemsList.Count > 0; } }
        public ObservableCollection<AcceptErrorModel> MedsList { get; private set; }
        public ObservableCollection<AcceptErrorModel> ProblemsList { get; private set; }

        public static void Execute(Window owner, ObservableCollection<AcceptErrorModel> errorsList)
        {
            var acceptErrorsViewModel = new AcceptErrorsViewModel(errorsList);
            var view = new AcceptErrorsView();
            acceptErrorsViewModel.CloseCallback = ob => view.Close();
            view.Title = "CIR Accept Processing Errors";
            view.DataContext = acceptErrorsViewModel;
            view.ShowDialog(owner);
        }

        /// <summary>
        /// Clears the target first, so a repeat call replaces rather than appends. Matching uses
        /// ordinal, case-sensitive string equality.
        /// </summary>
        private void ExtractList(ObservableCollection<AcceptErrorModel> list, string section)
        {
            list.Clear();
            foreach (var e in ErrorList.Where(e => e.Section == section))
            {
                list.Add(e);
            }
        }

        #region Command properties
        public ICommand CloseCommand
        {
            // Does nothing when no callback is set, as when the view model is built without
            // Execute.
            get { return GetCommand("CloseCommand", _ =>
            {
                if (CloseCallback != null)
                {
                    CloseCallback(null);
                }
            }, _ => true); }
        }
        #endregion
    }
}
