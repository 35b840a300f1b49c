/*
 * Exposes a CdaDocumentRecord's reconciled text and its allergy, problem and medication dates for
 * binding. The CdaDocumentRecord field must be set before any property is used, since each one
 * dereferences it without a check.
 */
using sydeLor.Model.Document;
using MSC.VC.Common;
using CDACommon.ViewModel;
using System;
using System.Windows.Controls;

namespace sydeLor.ViewModel
{
    public class CdaDocumentVm : BaseViewModel
    {
        public CdaDocumentRecord CdaDocumentRecord;

        public string Reconciled
        {
            get
            {
                return CdaDocumentRecord.Reconciled;
            }
        }

        public DateTime? AllergyDateTime
        {
            get
            {
                return CdaDocumentRecord.AllergyDateTime;
            }
            // Each date setter raises a notification for Reconciled rather than for the date, so
            // bindings re-read Reconciled from the record after a date changes.
            set
            {
                CdaDocumentRecord.AllergyDateTime = value;
                NotifyPropertyChanged("Reconciled");
            }
        }

        public DateTime? ProblemDateTime
        {
            get
            {
                return CdaDocumentRecord.ProblemDateTime;
            }
            set
            {
                CdaDocumentRecord.ProblemDateTime = value;
                NotifyPropertyChanged("Reconciled");
            }
        }

        public DateTime? MedicationDateTime
        {
            get
            {
                return CdaDocumentRecord.MedicationDateTime;
            }
            set
            {
                CdaDocumentRecord.MedicationDateTime = value;
                NotifyPropertyChanged("Reconciled");
            }
        }
    }
}
