/*
 * Wraps copies of the given qualifier records as view models so a clinician can pick one
 * episodicity term. The command hands a term string to ResolveChangedEpisodicity, which clears
 * every selection, selects the first record with that term and stores it in ResolvedEpisodicity.
 * Any item's IsSelected change is re-raised as a ResolvedEpisodicity notification so bindings
 * refresh.
 */
using sydeLor.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace sydeLor.ViewModel
{
    public class EpisodicityResolution : BaseViewModel
    {

        private QualifierRecordViewModel _resolvedEpisodicity;
        public QualifierRecordViewModel ResolvedEpisodicity
        {
            get { return this._resolvedEpisodicity; }
            set { this._resolvedEpisodicity = value; }
        }

        private ObservableCollection<QualifierRecordViewModel> _pEpisodicities;
      
        public ObservableCollection<QualifierRecordViewModel> PEpisodicities
        {
            get { return this._pEpisodicities; }
            set { this._pEpisodicities = value; }
        }

        public ICommand ResolveEpisodicityCommand
        {
            get
            {
                // A parameter that is not a string becomes null, which then matches only a record
                // whose Term is null.
                return this.GetCommand("ResolveEpisodicityCommand",
                        o =>
                        {
                            string myTerm = o as string;
                            this.ResolveChangedEpisodicity(myTerm);
                        },
                        _ => true);
            }
        }

        public EpisodicityResolution(List<QualifierRecord> epiList)
        {
            _pEpisodicities = new ObservableCollection<QualifierRecordViewModel>();

            //copy the entire given list into a new copy of the qualifer records to assure we don't cross link records.
            QualifierRecordViewModel viewMod = null;
            QualifierRecord innerQR = null;

            foreach (QualifierRecord item in epiList)
            {
                innerQR = item.DeepCopy();
                viewMod = new QualifierRecordViewModel(innerQR);
                _pEpisodicities.Add(viewMod);
            }

            // Handlers are attached only to items present at construction; records added to the
            // collection later are not observed.
            foreach (QualifierRecordViewModel item in _pEpisodicities)
            {
                item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(qvm_PropertyChanged);
            }
        }

        void qvm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This only forwards the notification and never changes ResolvedEpisodicity, so a
            // selection made directly on an item is not reflected in that property.
            if (e.PropertyName == "IsSelected")
            {
                this.NotifyPropertyChanged("ResolvedEpisodicity");
            }
        }

        private void ResolveChangedEpisodicity(string myTerm)
        {
            // Clearing first keeps at most one record selected; each reset also fires the
            // forwarded notification.
            foreach (QualifierRecordViewModel epi in _pEpisodicities)
            {
                epi.IsSelected = false;
            }

            // With duplicate terms the first one wins; for terms Acute and Chronic, passing
            // Chronic selects only Chronic, while an unknown term leaves the result null and
            // nothing selected.
            ResolvedEpisodicity = _pEpisodicities.Where(e => e.Term == myTerm).FirstOrDefault();

            if (ResolvedEpisodicity != null)
            {
                ResolvedEpisodicity.IsSelected = true;
            }

            NotifyPropertyChanged("PEpisodicities");
            NotifyPropertyChanged("ResolvedEpisodicity");
        }
    }
}
