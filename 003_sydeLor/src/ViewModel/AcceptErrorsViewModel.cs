/*
 * Shows the user the errors from accepting items, split by section. The constructor keeps the full
 * list and copies items whose Section is "Allergies", "Medications" or "Problems" into three
 * separate lists, each with a flag saying whether it has items. Execute builds the view, wires
 * CloseCallback to close it, sets the title and DataContext and shows it modally over the owner.
 * CloseCommand only invokes that callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using sydeLor.Model;
using sydeLor.Views;
using MSC.VC.Common.Extensions;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using CDACommon.Extensions;

namespace sydeLor.ViewModel
{
    // Let de user know what accepts worked and which did not.
    public class AcceptErrorsViewModel : ViewModelBase, ICloseCommandProvider
    {
        public AcceptErrorsViewModel(IEnumerable<AcceptErrorModel> errors)
        {
            AllergiesList = new ObservableCollection<AcceptErrorModel>();
            MedsList = new ObservableCollection<AcceptErrorModel>();
            ProblemsList = new ObservableCollection<AcceptErrorModel>();

            // Every later list is filtered from this collection, so it must be set before the
            // ExtractList calls.
            ErrorList = errors.AsObservable();
            this.NotifyPropertyChanged("ErrorList");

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

        public ObservableCollection<AcceptErrorModel> ErrorList { get; private set; }
        public ObservableCollection<AcceptErrorModel> AllergiesList { get; private set; }
        public bool HasAllergies => AllergiesList.Count > 0;
        public ObservableCollection<AcceptErrorModel> MedsList { get; private set; }
        public bool HasMeds => MedsList.Count > 0;

        public ObservableCollection<AcceptErrorModel> ProblemsList { get; private set; }
        public bool HasProblems => ProblemsList.Count > 0;
              

        /// <summary>
        /// Blocks until the dialog closes because the view is shown modally.
        /// </summary>
        public static void Execute(Window owner, IEnumerable<AcceptErrorModel> errorsList)
        {          
            var vm = new AcceptErrorsViewModel(errorsList);
            var v = new AcceptErrorsView();

            vm.CloseCallback = (ob) => { v.Close(); };
            v.Title = "CIR Accept Processing Errors";
            v.DataContext = vm;
            v.ShowDialog(owner);
        }


        /// <summary>
        /// Empties the target first, then copies items whose Section equals the name exactly; items
        /// of any other section appear only in ErrorList.
        /// </summary>
        private void ExtractList(ObservableCollection<AcceptErrorModel> list, string section)
        {
            list.Clear();
            foreach (var item in ErrorList.Where(e => e.Section == section))
                list.Add(item);
        }

        public Action<object> CloseCallback { get; set; }
        public ICommand CloseCommand
        {
            // Always enabled; does nothing when no callback is set.
            get { return GetCommand("CloseCommand", (_) => CloseCallback?.Invoke(null), (_) => true); }
        }
    }
}
