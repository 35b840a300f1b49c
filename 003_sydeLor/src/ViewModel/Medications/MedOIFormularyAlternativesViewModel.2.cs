/*
 * Runs the formulary-alternatives dialog for a medication that is not in the formulary. Execute
 * turns the delimited entries into unique id and text pairs, sorts them by id, and fills
 * LstChecks. It then sets the dialog texts and shows the view with this object as its context. The
 * view's commands answer through CloseCallback, which closes the dialog and records Yes or No. A
 * Yes with a selection rewrites the medication's orderable item. The bound properties raise change
 * notices, including those for derived visibility flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using sydeLor.Model.Medications;
using sydeLor.Views.Medications;
using FENLEVEL.VC.Common;

namespace sydeLor.ViewModel.Medications
{
    public class MedOIFormularyAlternativesViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Keyed by numeric id with the display text as value, filled by Execute in sorted order.
        /// </summary>
        private readonly Dictionary<int, string> _lstChecks = new Dictionary<int, string>();
        private readonly IList<string> _displayList = new List<string>();
        /// <summary>
        /// The default pair (0, null) stands for no selection, which Execute detects through the
        /// null Value.
        /// </summary>
        KeyValuePair<int, string> _selectedItem;
        private string _footer = "";
        private string _header = "";
        private string _btnAcceptHeader = "";
        private bool _btnAcceptIsVisible = true;
        private string _btnCancelHeader = "";
        private bool _btnCancelIsVisible = true;

        public MedOIFormularyAlternativesViewModel(System.Windows.Window owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Answers No by passing false. The null check matters because CloseCallback is assigned
        /// only inside Execute.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", p =>
                {
                    if (CloseCallback != null)
                    {
                        CloseCallback(false);
                    }
                }, p => true);
            }
        }

        /// <summary>
        /// Answers Yes by passing true to the same callback that CloseCommand uses.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand", p =>
                {
                    if (CloseCallback != null)
                    {
                        CloseCallback(true);
                    }
                }, p => true);
            }
        }
				
        public void Execute(MedicationModel medication, IList<string> list, bool invertSort = false)
        {
            // Starts true and is overwritten with the answer when CloseCallback runs.
            var _return = true;
            // With no entries, only a message is shown: no dialog appears and AltChecked is left
            // unchanged.
            if (list.Count == 0)
            {
				Utility.ShowInfo("This drug is not in the formulary!"+ 
                                    "\nThere are no formulary alternatives entered for this item."+
                                    "\nPlease consult with your pharmacy before ordering this item.", "No Formulary Alternatives");
                return;
            }

			// A list of text and id pairs rather than a keyed map, so several ids may share one
			// text.
			var dictionary = new List<KeyValuePair<string, int>>();
			var seen = new HashSet<string>();

			foreach (var item in list)
			{
				// The first MFunctions.U-delimited piece gives the id and the second gives the
				// text.
				var id = Utility.StrToIntDef(item.Piece(MFunctions.U), 0);
				var display = item.Piece(MFunctions.U, 2);
				// A repeated id and text pair is skipped; one text may come with several ids.
				if (seen.Add(id + MFunctions.U + display)) dictionary.Add(new KeyValuePair<string, int>(display, id));
			}

			// Sorting is by numeric id, ascending unless invertSort is set. For example, ids 12, 3
			// and 7 come out as 3, 7, 12, or as 12, 7, 3 when inverted.
			IOrderedEnumerable<KeyValuePair<string, int>> orderedByValues = invertSort ? dictionary.OrderByDescending(pair => pair.Value) : dictionary.OrderBy(pair => pair.Value);

			// Offered by number and name (LstChecks), so the selection (SelectedItem) gives both.
			foreach (var alt in orderedByValues) _lstChecks.Add(alt.Value, alt.Key);

			Title = "Formulary Alternatives";
			Header = "The selected drug is not in the formulary.  Alternatives are:";
			Footer = "Do you wish to use the selected alternative instead?";
			ButtonAcceptHeader = "Yes";
			ButtonAcceptIsVisible = true;
			ButtonCancelHeader = "No";
			ButtonCancelIsVisible = true;

			// The callback is assigned before the dialog is shown, so either command can close it
			// and pass back its answer.
			var dlg = new AcceptOrderView();
			CloseCallback = (save) =>
			{
				dlg.Close();
				_return = save;
			};

			dlg.Context = this;
			dlg.ShowDialog(Owner);
			// Only a Yes answer with a selection replaces the orderable item's id and text (closing
			// the window answers No).
			if (_return && SelectedItem.Value != null)
			{
				// The Key is the numeric id and the Value is the text, both taken from the chosen
				// LstChecks entry.
				medication.OrderableItem.Id = SelectedItem.Key;
				medication.OrderableItem.Str = SelectedItem.Value;
			}
		    // Set whenever the dialog was shown, whether the answer was Yes or No.
		    medication.AltChecked = true;
		}

        public string ButtonAcceptHeader
        {
            get
            {
                return _btnAcceptHeader;
            }
            set
            {
                _btnAcceptHeader = value;
                NotifyPropertyChanged("ButtonAcceptHeader");
            }
        }

        /// <summary>
        /// Also notifies ShowButtons, because that value is derived from this one.
        /// </summary>
        public bool ButtonAcceptIsVisible
        {
            get
            {
                return _btnAcceptIsVisible;
            }
            set
            {
                _btnAcceptIsVisible = value;
                NotifyPropertyChanged("ButtonAcceptIsVisible");
                NotifyPropertyChanged("ShowButtons");
            }
        }

        public string ButtonCancelHeader
        {
            get
            {
                return _btnCancelHeader;
            }
            set
            {
                _btnCancelHeader = value;
                NotifyPropertyChanged("ButtonCancelHeader");
            }
        }

        /// <summary>
        /// Also notifies ShowButtons, because that value is derived from this one.
        /// </summary>
        public bool ButtonCancelIsVisible
        {
            get
            {
                return _btnCancelIsVisible;
            }
            set
            {
                _btnCancelIsVisible = value;
                NotifyPropertyChanged("ButtonCancelIsVisible");
                NotifyPropertyChanged("ShowButtons");            
            }
        }

        /// <summary>
        /// Assigned by Execute. The Save and Close commands call it with true or false.
        /// </summary>
        public Action<bool> CloseCallback { get; set; }

        public Dictionary<int, string> LstChecks
        {
            get { return _lstChecks; }
        }

        public IList<string> DisplayList
        {
            get
            {
                return _displayList;
            }
        }

        /// <summary>
        /// Also notifies FooterIsVisible, because that value is derived from the footer text.
        /// </summary>
        public string Footer
        {
            get
            {
                return _footer;
            }
            set
            {
                _footer = value;
                NotifyPropertyChanged("Footer");
                NotifyPropertyChanged("FooterIsVisible");
            }
        }

        /// <summary>
        /// False for null or "", so an empty footer hides its area.
        /// </summary>
        public bool FooterIsVisible
        {
            get
            {
                return !string.IsNullOrEmpty(Footer);
            }
        }

        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
                NotifyPropertyChanged("Header");
                NotifyPropertyChanged("HeaderIsVisible");
            }
        }

        public bool HeaderIsVisible
        {
            get
            {
                return !string.IsNullOrEmpty(Header);
            }
        }

        public KeyValuePair<int,string> SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
        }
        }

        /// <summary>
        /// False only when both buttons are hidden; for example, hiding only Cancel still leaves
        /// this true.
        /// </summary>
        public bool ShowButtons
        {
            get
            {
                return ButtonAcceptIsVisible || ButtonCancelIsVisible;
            }
        }
    }
}
