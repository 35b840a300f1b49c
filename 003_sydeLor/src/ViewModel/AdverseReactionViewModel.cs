/*
 * Backs an adverse reaction form in which most input values sit next to a read-only label taken
 * from Keys.AdverseReactionVmTitles, so the view can bind label and value from one object. The
 * setters only store their values and call nothing else.
 */
using sydeLor.Model;
using sydeLor.Service;
using MSC.VC.Common;
using System.Windows;
using CDACommon.ViewModel;

namespace sydeLor.ViewModel
{
    public class AdverseReactionViewModel : BaseViewModel
    {
        /// <summary>
        /// TypeOfAllergy, like the other values, is free text with no check against a fixed list.
        /// </summary>
        private string _typeOfAllergy;
        public string TypeOfAllergy
        {
            get { return _typeOfAllergy; }
            set { _typeOfAllergy = value; }
        }
        /// <summary>
        /// Title getters read the Keys constant on every access and have no setter, so these labels
        /// change only through Keys.
        /// </summary>
        public string TypeOfAllergyTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.TypeOfAllergy;
            }
        }

        /// <summary>
        /// DrugTitle is the one settable label: it has no Keys default and stays null until a
        /// caller assigns it.
        /// </summary>
        private string _drugTitle;
        public string DrugTitle
        {
            get
            {
                return _drugTitle;
            }

            set
            {
                _drugTitle = value;
            }
        }
        private string _drug;
        public string Drug
        {
            get { return _drug; }
            set { _drug = value; }
        }
        public string ReactionTitle
        {
            get 
            {
                return Keys.AdverseReactionVmTitles.Reaction;
            }
        }
        private string _reaction;
        public string Reaction
        {
            get { return _reaction; }
            set { _reaction = value; }
        }
        public string SeverityTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.Severity;
            }
        }
        private string _severity;
        public string Severity
        {
            get { return _severity; }
            set { _severity = value; }
        }
        /// <summary>
        /// MedicationInformation, RouteOfAdministration, ProductForm, Narrative and Sig follow the
        /// same pattern of a Keys label plus a stored string.
        /// </summary>
        public string MedicationInformationTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.MedicationInformation;
            }
        }
        private string _medicationInformation;
        public string MedicationInformation
        {
            get { return _medicationInformation; }
            set { _medicationInformation = value; }
        }
        public string RouteOfAdministrationTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.RouteOfAdministration;
            }
        }
        private string _routeOfAdministration;
        public string RouteOfAdministration
        {
            get { return _routeOfAdministration; }
            set { _routeOfAdministration = value; }
        }

        public string ProductFormTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.ProductForm;
            }
        }
        private string _productForm;
        public string ProductForm
        {
            get { return _productForm; }
            set { _productForm = value; }
        }
        public string NarrativeTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.Narrative;
            }
        }
        private string _narrative;
        public string Narrative
        {
            get { return _narrative; }
            set { _narrative = value; }
        }
        public string SigTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.Sig;
            }
        }
        private string _sig;
        public string Sig
        {
            get { return _sig; }
            set { _sig = value; }
        }
    }
}
