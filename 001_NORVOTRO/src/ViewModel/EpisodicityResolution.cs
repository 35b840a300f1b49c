using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;

using NORVOTRO.Base;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    public class EpisodicityResolution : BaseViewModel
    {
        #region Data
        private QualifierRecord _resolvedEpisodicity;
        #endregion

        #region Constructor

        /// <summary>
        /// Copies the given episodicities and listens for their selection changes.
        /// </summary>
        /// <param name="epiList"></param>
        public EpisodicityResolution(ObservableCollection<QualifierRecord> epiList)
        {
            Episodicities = new ObservableCollection<QualifierRecord>();

            // Add a copy of each Episodicity to the Episodicities collection of the EpisodicityResolution class.
            foreach (QualifierRecord qr in epiList)
            {
                // Deep copies let the user change selections without altering the caller's records
                // until a resolution is taken.
                QualifierRecord qvm = qr.DeepCopy();
                Episodicities.Add(qvm);
            }

            foreach (QualifierRecord e in Episodicities)
            {
                // Every copy is subscribed, so an IsSelected change on any of them refreshes the
                // ResolvedEpisodicity bindings.
                e.PropertyChanged += new PropertyChangedEventHandler(qvm_PropertyChanged);
            }
        }

   #endregion

        #region Public Members

        /// <summary>
        /// 
        /// </summary>
        /// <value>The resolved episodicity.</value>
        public QualifierRecord ResolvedEpisodicity
        {
            get
            {
                return _resolvedEpisodicity;
            }

            set
            {
                _resolvedEpisodicity = value;
                NotifyPropertyChanged("ResolvedEpisodicity");
            }
        }

        /// <summary>
        /// Gets the episodicities.
        /// </summary>
        /// <value>The episodicities.</value>
        public ObservableCollection<QualifierRecord> Episodicities { get; set; }

        /// <summary>
        /// Gets the episodicity resolution command.
        /// </summary>
        /// <value>The episodicity resolution command.</value>
        public ICommand ResolveEpisodicityCommand
        {
            get
            {
                return GetCommand(
                    value: param =>
                    {
                        // A non-string parameter becomes null. It then matches only a record whose
                        // Term is null.
                        string episodicityTerm = param as string;
                        ResolveChangedEpisodicity(episodicityTerm);
                    },

                    canExecute: _ => true);
            }
        }
        #endregion
        #region Private Members

        /// <summary>
        /// A Changed event of Selection in qvmEpisodicity handler.
        /// Invoked by Episodicity term clicked.  When this handler is running, new term has been selected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void qvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                // The bindings are only re-read here. ResolvedEpisodicity itself changes only
                // through ResolveEpisodicityCommand.
                NotifyPropertyChanged("ResolvedEpisodicity"); //In this case, there is no other piece of data that needs to be updated
            }
        }

        /// <summary>
        /// Invoked by the Episodicity selection button, passing the
        /// "term" of the Episodicity selected, and makes it the resolved one.
        /// </summary>
        /// <param name="term">The term.</param>
        private void ResolveChangedEpisodicity(string term)
        {
            // Null when no term matches. With duplicate terms, the first record in list order
            // wins.
            ResolvedEpisodicity = Episodicities.FirstOrDefault(e => e.Term == term);
            // Raised so views bound to the copies re-read them after a resolution.
            NotifyPropertyChanged("Episodicities");
            NotifyPropertyChanged("ResolvedEpisodicity");
        }

        #endregion

    }

}
