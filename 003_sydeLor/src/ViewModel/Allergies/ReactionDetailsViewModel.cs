/*
 * Detail panel for the selected local and source reactions that re-exposes the reconciliation
 * commands of the given provider under detail-view names and reports whether the chosen local
 * reaction is active.
 */
using MSC.VC.Common.EHR;
using MSC.VC.Common.Extensions;
using System.Collections.Generic;
using System.Windows.Input;

namespace sydeLor.ViewModel.Allergies
{
    public class ReactionDetailsViewModel : DetailsViewModel<RPMSAdverseViewModel, SourceAdverseReactionViewModel>
    {
        /// <summary>
        /// Source of every command this view exposes; each command property reads it again on every
        /// get.
        /// </summary>
        IProvideAllergyReconcileCommands _arCommandProvider;

        public ReactionDetailsViewModel(IProvideAllergyReconcileCommands arCommandProvider, IEnumerable<RPMSAdverseViewModel> rpmsObjects, IEnumerable<SourceAdverseReactionViewModel> sourceObjects)
            : base(arCommandProvider, rpmsObjects, sourceObjects)
        {
            _arCommandProvider = arCommandProvider;
        }

        public ICommand RpmsArChangeCommand => _arCommandProvider.RpmsChangeCommand;

        public ICommand RpmsArEnteredInErrorCommand => _arCommandProvider.RpmsEnteredInErrorCommand;

        public ICommand RpmsArInactivateNoLongerAllergicCommand => _arCommandProvider.RpmsInactivateNoLongerAllergicCommand;

        public ICommand RpmsArInactivateTolerableCommand => _arCommandProvider.RpmsInactivateTolerableCommand;

        public ICommand RpmsArReactivateCommand => _arCommandProvider.RpmsReactivateCommand;

        public ICommand RpmsArReviewedNoActionCommand => _arCommandProvider.RpmsReviewedNoActionCommand;

        public override RPMSAdverseViewModel SelectedRpmsObject
        {
            get => base.SelectedRpmsObject;
            // SelectedRpmsObjectIsActive depends on this selection, so it is notified by name
            // whenever the selection changes.
            set
            {
                base.SelectedRpmsObject = value;
                NotifyPropertyChanged("SelectedRpmsObjectIsActive");
            }
        }

        /// <summary>
        /// True only when a local reaction is selected and its Status equals "ACTIVE" by EqualsI;
        /// no selection yields false.
        /// </summary>
        public bool SelectedRpmsObjectIsActive => SelectedRpmsObject?.Status.EqualsI("ACTIVE") == true;

        public ICommand SourceArAddCommand => _arCommandProvider.SourceAddCommand;

        public ICommand SourceArDontAddNotSignificantCommand => _arCommandProvider.SourceDoNotAddNotSignificantCommand;

        public ICommand SourceArDontAddRedundantCommand => _arCommandProvider.SourceDoNotAddRedundantCommand;
    }
}
