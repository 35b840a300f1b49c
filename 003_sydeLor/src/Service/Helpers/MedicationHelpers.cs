/*
 * Decides whether a medication from an incoming clinical document matches a local or reconciled
 * medication, and uses that test to pair the two lists and build the reconciled list. A match is
 * tried by RxNorm code first, then by the whole name, then by the first space-separated word of
 * the name. Entries in the local and reconciled lists are tied together by the Medication Ien. The
 * lookup and action-setting methods add new entries to the reconciled list that the caller passes
 * in.
 */
using sydeLor.Model;
using sydeLor.Model.Medications;
using sydeLor.ViewModel.Medications;
using MSC.VC.Common.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace sydeLor.Service.Helpers
{
    public static class MedicationHelpers
    {
        /// <summary>
        /// The || chain stops at the first test that succeeds, so a code match skips both name
        /// tests. For example, "Lisinopril 10 MG Tablet" and "Lisinopril 20 MG" differ in full name
        /// but both start with "Lisinopril", so the last test matches them.
        /// </summary>
        public static bool CompareReconciledMedToSourceMed(ReconciledMedicationsViewModel recMed, SourceMedicationViewModel srcMed)
        {
            return CompareReconciledMedToSourceMedByCodes(recMed, srcMed)
                || CompareReconciledMedToSourceMedByNames(recMed, srcMed)
                || CompareReconciledMedToSourceMedByNamesFirstPart(recMed, srcMed);
        }

        /// <summary>
        /// Uses the same three tests in the same order as the reconciled comparison above, but
        /// reads the local medication's MedicationName instead of Medication.Name.
        /// </summary>
        public static bool CompareRpmsMedToSourceMed(RPMSMedViewModel rpmsMed, SourceMedicationViewModel srcMed)
        {
            return CompareRpmsMedToSourceMedByCodes(rpmsMed, srcMed)
                || CompareRpmsMedToSourceMedByNames(rpmsMed, srcMed)
                || CompareRpmsMedToSourceMedByNamesFirstPart(rpmsMed, srcMed);
        }


        /// <summary>
        /// SingleOrDefault returns null when no entry has the Ien and throws when more than one
        /// does, so each Ien must appear at most once in the list.
        /// </summary>
        public static ReconciledMedicationsViewModel FindReconciledMed(ReconciledMedicationsViewModel reconItem, IList<ReconciledMedicationsViewModel> reconciledMedications)
        {
            return reconciledMedications.SingleOrDefault(r => r.Medication.Ien == reconItem.Medication.Ien);
        }

        /// <summary>
        /// Returns the first entry with the same Ien, or null if none has it, and never throws on
        /// duplicate Iens.
        /// </summary>
        public static RPMSMedViewModel RecMedFindRmpsMed(ReconciledMedicationsViewModel reconItem, IList<RPMSMedViewModel> rpmsMedications)
        {
            RPMSMedViewModel rpmsMed = null;
            foreach (RPMSMedViewModel med in rpmsMedications)
            {
                if (med.Medication.Ien == reconItem.Medication.Ien)
                {
                    rpmsMed = med;
                    break;
                }
            }
            return rpmsMed;
        }

        /// <summary>
        /// Find-or-create: when no reconciled entry has this Ien, a new one is built from the local
        /// medication and appended to the caller's list, so a second call returns that same entry.
        /// </summary>
        public static ReconciledMedicationsViewModel RPMSGetReconcileMed(RPMSMedViewModel rpmsMed, IList <ReconciledMedicationsViewModel> reconciledMedications)
        {
            ReconciledMedicationsViewModel result = reconciledMedications.SingleOrDefault(r => r.Medication.Ien == rpmsMed.Medication.Ien);
            if (result == null)
            {
                result = rpmsMed.Medication.ToReconciledMedicationsViewModel();
                reconciledMedications.Add(result);
            }
            return result;
        }

        /// <summary>
        /// The Contains check keeps one copy of a source view model even if it appears more than
        /// once in the input list.
        /// </summary>
        public static List<SourceMedicationViewModel> RpmsMedFindMatchingCdaMeds(RPMSMedViewModel rpmsMed, IList<SourceMedicationViewModel> srcMedList)
        {
            List<SourceMedicationViewModel> result = new List<SourceMedicationViewModel>();
            foreach (SourceMedicationViewModel srcMed in srcMedList.Where(srcMed => CompareRpmsMedToSourceMed(rpmsMed, srcMed)))
            { 
                if (!result.Contains(srcMed))
                {
                    result.Add(srcMed);
                }
            }
            return result;
        }

        /// <summary>
        /// Entries whose action is Redundant are ignored, so a source medication whose only
        /// reconciled entry is Redundant counts as not yet added.
        /// </summary>
        public static bool SourceMedAlreadyAddedToReconcilePane(SourceMedicationViewModel srcMed, IEnumerable<ReconciledMedicationsViewModel> reconciledMedications)
        {
            return reconciledMedications.Any(r => r.Medication.SourceViewModel == srcMed && r.CcdaActionCode != CcdaActions.Redundant);
        }

        /// <summary>
        /// Each local medication is added at most once, even if the input holds the same instance
        /// twice.
        /// </summary>
        public static List<RPMSMedViewModel> SourceMedFindMatchingRpmsMeds(SourceMedicationViewModel srcMed, IEnumerable<RPMSMedViewModel> rpmsMedList)
        {
            List<RPMSMedViewModel> result = new List<RPMSMedViewModel>();
            foreach (RPMSMedViewModel rpmsMed in rpmsMedList)
            {
                if (CompareRpmsMedToSourceMed(rpmsMed, srcMed))
                {
                    if (!result.Contains(rpmsMed))
                    {
                        result.Add(rpmsMed);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only selected source medications are changed; each gets the action, and so do all
        /// reconciled entries whose MedicationName matches its Medication text.
        /// </summary>
        public static void SourceMedsSetReconcileAction(IList<SourceMedicationViewModel> srcMeds, IList<ReconciledMedicationsViewModel> reconciledMeds,
            CcdaActions actionCode)
        {
            foreach (var srcMed in srcMeds.Where(x => x.IsSelected))
            {
                srcMed.CcdaAction = actionCode;
                // The query is deferred, so the Any call below runs it again; it filters only by
                // name, and setting the action codes does not change which entries it returns.
                var reconciledMedicationsViewModels = reconciledMeds.Where(x => x.MedicationName.EqualsI(srcMed.Medication));
                foreach (var reconItem in reconciledMedicationsViewModels)
                {
                    reconItem.CcdaActionCode = actionCode;
                }

                // When no reconciled entry has a matching name, a new one is built from the source
                // medication with the chosen action and appended.
                if (!reconciledMedicationsViewModels.Any())
                {
                    ReconciledMedicationsViewModel newMed = new ReconciledMedicationsViewModel
                    {
                        Medication = MedicationModel.FromCdaMedViewModel(srcMed),
                        Status = srcMed.Status,
                        CcdaActionCode = actionCode
                    };
                    reconciledMeds.Add(newMed);
                }
            }
        }


        /// <summary>
        /// The code is used only when the code system is RXNORM and the code is present, so a
        /// source medication with no code never matches here.
        /// </summary>
        private static bool CompareReconciledMedToSourceMedByCodes(ReconciledMedicationsViewModel recMed, SourceMedicationViewModel srcMed)
        {
            bool result = srcMed.CodeSystemName.EqualsI("RXNORM")
                && !string.IsNullOrEmpty(srcMed.Code)
                && srcMed.Code == recMed.Medication.RxNorm;
            return result;
        }

        private static bool CompareReconciledMedToSourceMedByNames(ReconciledMedicationsViewModel recMed, SourceMedicationViewModel srcMed)
        {
            return srcMed.MedicationName.EqualsI(recMed.Medication.Name);
        }

        /// <summary>
        /// Only the text before the first space is compared, after trimming; a name with no space
        /// is compared as a whole.
        /// </summary>
        private static bool CompareReconciledMedToSourceMedByNamesFirstPart(ReconciledMedicationsViewModel recMed, SourceMedicationViewModel srcMed)
        {
            string recMedFirstPart = recMed.Medication.Name.Trim().Split(' ')[0];
            string srcMedFirstPart = srcMed.Medication.Trim().Split(' ')[0];
            return srcMedFirstPart.Trim().EqualsI(recMedFirstPart.Trim());
        }

        private static bool CompareRpmsMedToSourceMedByCodes(RPMSMedViewModel rpmsMed, SourceMedicationViewModel srcMed)
        {
            bool result = srcMed.CodeSystemName.EqualsI("RXNORM")
                && !string.IsNullOrEmpty(srcMed.Code)
                && srcMed.Code == rpmsMed.Medication.RxNorm;
            return result;
        }

        private static bool CompareRpmsMedToSourceMedByNames(RPMSMedViewModel rpmsMed, SourceMedicationViewModel srcMed)
        {
            return srcMed.MedicationName.EqualsI(rpmsMed.MedicationName);
        }

        /// <summary>
        /// Uses the source's Medication text, while the full-name test uses its MedicationName.
        /// </summary>
        private static bool CompareRpmsMedToSourceMedByNamesFirstPart(RPMSMedViewModel rpmsMed, SourceMedicationViewModel srcMed)
        {
            string rpmsMedFirstPart = rpmsMed.MedicationName.Trim().Split(' ')[0];
            string srcMedFirstPart = srcMed.Medication.Trim().Split(' ')[0];
            return srcMedFirstPart.Trim().EqualsI(rpmsMedFirstPart.Trim());
        }
    }
}
