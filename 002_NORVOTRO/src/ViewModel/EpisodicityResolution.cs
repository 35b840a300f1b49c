/*
 * Lets the user settle on one episodicity from a list of qualifier records. The constructor fills
 * EREpisodicities with the DeepCopy result of each record and subscribes to each entry's changes.
 * The resolve command takes a term string and stores the first entry whose Term matches.
 */
using NORVOTRO.Base;
using NORVOTRO.Model;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;


namespace NORVOTRO.ViewModel
{
    public class EpisodicityResolution:BaseViewModel
    {
        public EpisodicityResolution(ObservableCollection<QualifierRecord> epiList)
        {

            EREpisodicities = new ObservableCollection<QualifierRecord>();
            foreach (var epi in epiList)
            {
                var evm = epi.DeepCopy();
                EREpisodicities.Add(evm);
            }
            foreach (var evm in EREpisodicities)
            {
                // Subscription happens only here, so entries added to EREpisodicities later are
                // not watched.
                evm.PropertyChanged += qvm_PropertyChanged;
            }

        }

        void qvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An IsSelected change on any entry leaves the stored value as it is. It only
            // re-announces ResolvedEpisodicity so bindings read it again.
            if (e.PropertyName == "IsSelected")
            {
                NotifyPropertyChanged("ResolvedEpisodicity");
            }
        }
        private QualifierRecord _resolvedEpisodicity;
        public QualifierRecord ResolvedEpisodicity
        {
            get { return _resolvedEpisodicity; }
            set
            {

                _resolvedEpisodicity = value;
                NotifyPropertyChanged("ResolvedEpisodicity");
            }
        }

        public ObservableCollection<QualifierRecord> EREpisodicities { get; set; }

        public ICommand ResolveEpisodicityCommand
        {
            get
            {
                return GetCommand("ResolveEpisodicityCommand", (param) =>
                  { var term = param as string; ResolveChangedEpisodicity(term); },
                  _ => true);
            }
        }
        private void ResolveChangedEpisodicity(string term)
        {
            // If several entries share a term, the first wins. If no term matches, or the
            // parameter is not a string, the result is null.
            ResolvedEpisodicity = EREpisodicities.FirstOrDefault(e => e.Term == term);
            NotifyPropertyChanged("EREpisodicities");
            NotifyPropertyChanged("ResolvedEpisodicity");
        }
    }
}
