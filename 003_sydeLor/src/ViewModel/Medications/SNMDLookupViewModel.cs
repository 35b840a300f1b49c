/*
 * Looks up the SNOMED CT concept (the clinical indication) an order lacks, before it is renewed
 * (SNMDLookupView). Search asks the host's SNOMED service for the text typed (CDACommon's
 * SnomedService, "DescID^ConceptID^Description^..."); Save returns the concept found, Close
 * returns nothing. Execute shows the dialog and tells whether it was saved.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using MSC.VC.Common;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;

namespace sydeLor.ViewModel.Medications
{
    public class SNMDLookupViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
    {
        private string _conceptId = "";
        private string _description = "";
        private string _searchText = "";

        public SNMDLookupViewModel(Window owner)
        {
            Owner = owner;
            Title = "Clinical Indication (SNOMED CT)";
        }

        public Action<bool> CloseCallback { get; set; }

        public ICommand CloseCommand => GetCommand("CloseCommand", _ => CloseCallback?.Invoke(false), _ => true);

        public string ConceptId
        {
            get { return _conceptId; }
            private set
            {
                _conceptId = value;
                NotifyPropertyChanged("ConceptId");
            }
        }

        public string Description
        {
            get { return _description; }
            private set
            {
                _description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public string OrderText { get; private set; }

        public ICommand SaveCommand => GetCommand("SaveCommand", _ => CloseCallback?.Invoke(true), _ => !string.IsNullOrEmpty(ConceptId), "ConceptId");

        public ICommand SearchCommand => GetCommand("SearchCommand", _ => Search(), _ => true);

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                NotifyPropertyChanged("SearchText");
            }
        }

        /// <summary>Shows the lookup for the order (of the patient and encounter); true when saved, sctid then the concept chosen.</summary>
        public bool Execute(string patient, string encounter, string orderId, string orderText, out string sctid)
        {
            var saved = false;
            OrderText = orderText;
            Title = "Clinical Indication (SNOMED CT) - order " + orderId;
            var view = new Views.Medications.SNMDLookupView { DataContext = this };
            CloseCallback = save =>
            {
                saved = save;
                view.Close();
            };
            view.ShowDialog(Owner);
            sctid = saved ? ConceptId : "";
            return saved;
        }

        private void Search()
        {
            if (!SnomedService.IsAvailable)
            {
                MessageService.ErrorMessage("SNOMED Service is not running.", "SNOMED CT");
                return;
            }
            var concept = SnomedService.Execute(SearchText);
            ConceptId = concept.Piece("^", 2);
            Description = concept.Piece("^", 3);
        }
    }
}
