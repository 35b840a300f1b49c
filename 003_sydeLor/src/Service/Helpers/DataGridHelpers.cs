using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using sydeLor.Model;
using sydeLor.Model.Medications;
using sydeLor.ViewModel.Medications;
using Microsoft.Windows.Controls;
using DataGridRow = System.Windows.Controls.DataGridRow;

namespace sydeLor.Service.Helpers
{
    /// <summary>
    /// Description: This class contains WPF DataGrid Helper Functions
    /// </summary>
    public static class DataGridHelpers
    {
        /// <summary>
        /// Finds a parent of a given item on the visual tree.
        /// 
        /// E.g.:
        /// var tabItem = 
        ///     ((FrameworkElement)e.OriginalSource).TryFindParent<TabItem>();
        ///
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="child">A direct or indirect child of the queried item.</param>
        /// <returns>
        /// The first parent item that matches the submitted type parameter.
        /// If not matching item can be found, a null parent is being returned.
        /// </returns>
        public static T TryFindParent<T>(this DependencyObject child)
          where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = child.GetParentObject();

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            // Recurses one level per ancestor until the type is found or the root gives a null
            // parent.
            if (parent != null)
                return parent;
            else
                return TryFindParent<T>(parentObject);
        }

        /// <summary>
        /// Reconciled Med and CDA Med Comparator.
        /// </summary>
        /// <param name="recMed"></param>
        /// <param name="srcMed"></param>
        /// <returns></returns>
        public static bool CompareReconciledMedToSourceMed(ReconciledMedicationsViewModel recMed, SourceMedicationViewModel srcMed)
        {
            // The checks run from strictest to loosest: RxNorm code, then full name, then first
            // word. The first that passes wins, and the caller is not told which one matched.
            if (CompareReconciledMedToSourceMedByCodes(recMed, srcMed))
                return true;

            if (CompareReconciledMedToSourceMedByNames(recMed, srcMed))
                return true;

            if (CompareReconciledMedToSourceMedByNamesFirstPart(recMed, srcMed))
                return true;

            return false;
        }

        private static bool CompareReconciledMedToSourceMedByCodes(ReconciledMedicationsViewModel recMed, SourceMedicationViewModel srcMed)
        {
            // Codes count only for an RXNORM source (any case), and an empty source code never
            // matches, so two blank codes do not pair. A null CodeSystemName throws.
            return srcMed.CodeSystemName.ToUpper() == "RXNORM"
                && !string.IsNullOrEmpty(srcMed.Code)
                && srcMed.Code == recMed.Medication.RxNorm;
        }

        private static bool CompareReconciledMedToSourceMedByNames(ReconciledMedicationsViewModel recMed, SourceMedicationViewModel srcMed)
        {
            //
            // Compare the name of the source med to the name of the reconciled med
            return srcMed.MedicationName.ToUpper() == recMed.Medication.Name.ToUpper();
        }

        private static bool CompareReconciledMedToSourceMedByNamesFirstPart(ReconciledMedicationsViewModel recMed, SourceMedicationViewModel srcMed)
        {
            //
            // Compare the first parts of the names. Assumes the first word is the name of the med.
            
            var strings1 = recMed.Medication.Name.Split(' ');
            // This holds the first word of the reconciled name, and the next one holds the first
            // word of srcMed.Medication, not MedicationName. The test is symmetric, so the pairing
            // is unaffected. Splitting an empty name yields one empty element, so index 0 never
            // throws.
            var srcMedName = strings1[0];

            var strings2 = srcMed.Medication.Split(' ');
            var recMedName = strings2[0];

            // Any strength or form after the first word is ignored, so "Lisinopril 10 MG Tab"
            // matches "LISINOPRIL 20mg". A leading space makes the first word empty, and two such
            // names match.
            return recMedName.Trim().ToUpper() == srcMedName.Trim().ToUpper();
        }

        /// <summary>
        /// RPMS Med and CDA Med Comparator.
        /// </summary>
        /// <param name="rpmsMed"></param>
        /// <param name="srcMed"></param>
        /// <returns></returns>
        public static bool CompareRpmsMedToSourceMed(RPMSMedViewModel rpmsMed, SourceMedicationViewModel srcMed)
        {
            // Same strictest-to-loosest order as the reconciled comparison, first match wins.
            if (CompareRpmsMedToSourceMedByCodes(rpmsMed, srcMed))
                return true;

            if (CompareRpmsMedToSourceMedByNames(rpmsMed, srcMed))
                return true;

            if (CompareRpmsMedToSourceMedByNamesFirstPart(rpmsMed, srcMed))
                return true;

            return false;
        }

        private static bool CompareRpmsMedToSourceMedByCodes(RPMSMedViewModel rpmsMed, SourceMedicationViewModel srcMed)
        {
            return srcMed.CodeSystemName.ToUpper() == "RXNORM"
                && !string.IsNullOrEmpty(srcMed.Code)
                && srcMed.Code == rpmsMed.Medication.RxNorm;
        }

        private static bool CompareRpmsMedToSourceMedByNames(RPMSMedViewModel rpmsMed, SourceMedicationViewModel srcMed)
        {
            //
            // Compare the name of the source med to the name of the RPMS med
            return srcMed.MedicationName.ToUpper() == rpmsMed.MedicationName.ToUpper();
        }

        private static bool CompareRpmsMedToSourceMedByNamesFirstPart(RPMSMedViewModel rpmsMed, SourceMedicationViewModel srcMed)
        {
            //
            // Compare the first parts of the names. Assumes the first word is the name of the med.

            var strings1 = rpmsMed.MedicationName.Split(' ');
            var srcMedName = strings1[0];



            // As with the reconciled comparison, this reads srcMed.Medication, while the full-name
            // check uses MedicationName.
            var strings2 = srcMed.Medication.Split(' ');
            var rpmsMedName = strings2[0];

            return rpmsMedName.Trim().ToUpper() == srcMedName.Trim().ToUpper();
        }

        public static bool CompareRpmsMedToReconciledMed(RPMSMedViewModel rpmsMed, ReconciledMedicationsViewModel recMed)
        {
            // Identity is the Ien alone; names and codes play no part here.
            return recMed.Medication.Ien == rpmsMed.Medication.Ien;
        }

        /// <summary>
        /// This method traverses the visual tree to find the parent object of the Control.
        /// 
        /// Note: This method is Content and or Framework aware
        /// </summary>
        /// <param name="child">This DependencyObject, and extension method belongs to the Controls visual tree</param>
        /// <returns>DependencyObject Parent</returns>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {

            if (child == null) return null;

            // Content elements are handled first because they are not visuals, and
            // VisualTreeHelper.GetParent throws for anything that is not a Visual or Visual3D.
            ContentElement contentElement = child as ContentElement;

            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);

                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            FrameworkElement frameworkElement = child as FrameworkElement;

            if (frameworkElement != null)
            {
                // The logical parent is preferred and the visual parent is the fallback, which
                // covers elements inside templates that have no logical parent.
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            return VisualTreeHelper.GetParent(child);
        }

        public static ReconciledMedicationsViewModel FindReconciledMed(ReconciledMedicationsViewModel reconItem, List<ReconciledMedicationsViewModel> reconciledMedications)
        {
            // SingleOrDefault throws InvalidOperationException if two entries share an Ien, so the
            // list must hold at most one per Ien. Returns null when none does.
            return reconciledMedications.SingleOrDefault(r => r.Medication.Ien == reconItem.Medication.Ien);
        }

        public static RPMSMedViewModel RecMedFindRmpsMed(ReconciledMedicationsViewModel reconItem, List<RPMSMedViewModel> rpmsMedications)
        {
            // Returns the first RPMS med with the same Ien, or null if none has it.
            RPMSMedViewModel rpmsMed = null;

            foreach (var rpmsMeds in rpmsMedications)
            {
                if (DataGridHelpers.CompareRpmsMedToReconciledMed(rpmsMeds, reconItem))
                {
                    rpmsMed = rpmsMeds;
                    break;
                }
            }

            return rpmsMed;
        }

        public static void RecMedsSetReconcileAction(ReconciledMedicationsViewModel reconItem, CcdaActions actionCode)
        {
            reconItem.CcdaActionCode = actionCode;
        }

        public static List<SourceMedicationViewModel> RpmsMedFindMatchingCdaMeds(RPMSMedViewModel rpmsMed, IList<SourceMedicationViewModel> srcMedList)
        {
            var srcMedsFound = new List<SourceMedicationViewModel>();

            foreach (var srcMed in srcMedList)
            {
                SourceMedicationViewModel srcMedFound = null;

                if (DataGridHelpers.CompareRpmsMedToSourceMed(rpmsMed, srcMed))
                    srcMedFound = srcMed;

                // Contains uses Equals, so a source med that appears twice in the input is
                // returned once.
                if (srcMedFound != null)
                    if (!srcMedsFound.Contains(srcMedFound))
                        srcMedsFound.Add(srcMedFound);
            }

            return srcMedsFound;
        }

        public static ReconciledMedicationsViewModel RPMSGetReconcileMed(RPMSMedViewModel rpmsMed, List<ReconciledMedicationsViewModel> reconciledMedications)
        {
            // This throws if two entries share the Ien. When none has it, a new entry is built
            // from the RPMS med and appended to the caller's list, so this never returns null and
            // changes the list.
            var recMedFound = reconciledMedications.SingleOrDefault(r => r.Medication.Ien == rpmsMed.Medication.Ien);
            if (recMedFound == null)
            {
                recMedFound = rpmsMed.Medication.ToReconciledMedicationsViewModel();
                reconciledMedications.Add(recMedFound);
            }
            return recMedFound;
        }

        /// <summary>
        /// This helps us determine if a source med has already been added to the Reconcile Pane
        /// </summary>
        /// <param name="srcMed"></param>
        /// <returns></returns>
        public static bool SourceMedAlreadyAddedToReconcilePane(SourceMedicationViewModel srcMed, List<ReconciledMedicationsViewModel> reconciledMedications)
        {            
            // Matches by reference to the same source view model, not by name or code. Entries
            // marked "CCDA: Do Not Add, Redundant" do not count as added. A message box is shown
            // whenever this returns true.
            bool srcMedAlreadyAdded = reconciledMedications.Any(r => (r.Medication.SourceViewModel == srcMed) && (r.CcdaActionCode != CcdaActions.Redundant));
            if (srcMedAlreadyAdded) MessageBox.Show( srcMed.Medication + " has already been added to the list of reconciled medications.");

            return srcMedAlreadyAdded;
        }

        public static List<RPMSMedViewModel> SourceMedFindMatchingRpmsMeds(SourceMedicationViewModel srcMed, IList<RPMSMedViewModel> rpmsMedList)
        {
            var rpmsMedsFound = new List<RPMSMedViewModel>();

            foreach (var rpmsDmed in rpmsMedList)
            {
                RPMSMedViewModel rpmsMedFound = null;

                // Same code, full name, first-word order as CompareRpmsMedToSourceMed, inlined;
                // each RPMS med is added at most once.
                if (CompareRpmsMedToSourceMedByCodes(rpmsDmed, srcMed))
                    rpmsMedFound = rpmsDmed;

                if (rpmsMedFound == null)
                {
                    if (CompareRpmsMedToSourceMedByNames(rpmsDmed, srcMed))
                        rpmsMedFound = rpmsDmed;
                }

                if (rpmsMedFound == null)
                {
                    if (CompareRpmsMedToSourceMedByNamesFirstPart(rpmsDmed, srcMed))
                        rpmsMedFound = rpmsDmed;
                }

                if (rpmsMedFound != null)
                    if (!rpmsMedsFound.Contains(rpmsMedFound))
                        rpmsMedsFound.Add(rpmsMedFound);
            }

            return rpmsMedsFound;
        }

        public static void SourceMedsSetReconcileAction(IList<SourceMedicationViewModel> srcMeds, IList<RPMSMedViewModel> rpmsMeds, List<ReconciledMedicationsViewModel> reconciledMeds, CcdaActions actionCode)
        {
            // Only selected source meds are processed. Each matching RPMS med gets the action on
            // its reconciled entry, and that entry is created if it is missing.
            foreach (var srcMed in srcMeds.Where(sm => sm.IsSelected))
            {
                var rpmsMedsFound = SourceMedFindMatchingRpmsMeds(srcMed, rpmsMeds);

                var matchedRpmsMeds = 0;

                foreach (var rpmsMed in rpmsMedsFound)
                {
                    var recConMed = RPMSGetReconcileMed(rpmsMed, reconciledMeds);

                    if (recConMed != null)
                    {
                        RecMedsSetReconcileAction(recConMed, actionCode);
                        matchedRpmsMeds++;
                    }
                }

                // No RPMS match, so a new reconciled entry is built from the source med itself and
                // carries the source status.
                if (matchedRpmsMeds == 0)
                {
                    // This means that the source med didn't match to any of the RPMS meds, which means 
                    // it's a new med. We need to add it to the list with the appropriate action attached.

                    ReconciledMedicationsViewModel recMedToBeAdded = new ReconciledMedicationsViewModel()
                    {
                        Medication = MedicationModel.FromCdaMedViewModel(srcMed),
                        Status = srcMed.Status
                    };

                    reconciledMeds.Add(recMedToBeAdded);
                    RecMedsSetReconcileAction(recMedToBeAdded, actionCode);
                }
            }
        }

        /// <summary>
        /// Returns a reference to the last open Window that matches the title
        /// </summary>
        /// <param name="title">Title of the open window being sought</param>
        /// <returns>Sought after Window if it exist in the collection of app win.</returns>
        public static Window GetWindow(string title)
        {
            Window returnWindow = null;

            try
            {
                var appWins = Application.Current.Windows.GetEnumerator();

                while (appWins.MoveNext())
                {
                    // The loop does not stop at a match, so when several windows share the title
                    // the last one in Application.Current.Windows is returned.
                    var window = (Window)appWins.Current;

                    if (window.Title == title)
                    {
                        returnWindow = window;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as no current Application, is shown to the user and the method
                // returns null.
                MessageBox.Show((ex.InnerException ?? ex).ToString());
            }

            return returnWindow;
        }

        /// <summary>
        /// Iterates through all the rows of a datagrid instance
        /// </summary>
        /// <param name="grid">DataGrid whos rows will be returned</param>
        /// <remarks>Reference http://stackoverflow.com/questions/3112103/wpf-attached-behavior-handling-databinding-in-datagrid-instance</remarks>
        /// <returns>Enumberable collection of DataGridRows</returns>
        public static IEnumerable<DataGridRow> GetDataGridRows(DataGrid grid)
        {
            var itemsSource = grid.ItemsSource;

            // A null ItemsSource yields a single null element, not an empty sequence, so callers
            // must allow for a null row.
            if (null == itemsSource) yield return null;

            if (null != itemsSource)
                foreach (var item in itemsSource)
                {
                    var row = grid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;

                    // Items whose rows have not been generated (for example, virtualized off
                    // screen) give no container and are skipped.
                    if (null != row) yield return row;
                }
        }
    }
}
