/*
 * The discontinue dialog (DiscontinueView): the medication being discontinued and the reasons to
 * choose from (MedsRpcCalls.ListDCReasons, the default preselected by MedsOrderProcessor). Save,
 * enabled once a reason is chosen, and Close reach CloseCallback with true and false; the caller
 * closes the view and reads Reason.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using sydeLor.Model.Medications;
using NORVOTRO.Model;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;

namespace sydeLor.ViewModel.Medications
{
    public class DiscontinueViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
    {
        private StringId _reason;

        public DiscontinueViewModel(MedicationModel medication)
        {
            Medication = medication;
            Title = "Discontinue " + medication?.Name;
        }

        public Action<bool> CloseCallback { get; set; }

        public ICommand CloseCommand => GetCommand("CloseCommand", _ => CloseCallback?.Invoke(false), _ => true);

        public MedicationModel Medication { get; }

        public StringId Reason
        {
            get { return _reason; }
            set
            {
                _reason = value;
                NotifyPropertyChanged("Reason");
            }
        }

        public IList<StringId> Reasons { get; set; } = new List<StringId>();

        public ICommand SaveCommand => GetCommand("SaveCommand", _ => CloseCallback?.Invoke(true), _ => Reason != null, "Reason");
    }
}
