/*
 * Shows the formulary-alternatives dialog for a drug outside the formulary. Execute parses each
 * entry into an ien and a name, drops exact duplicates, orders the names by ien and shows them in
 * an AcceptOrderView bound to this object. The dialog's Save and Close commands call
 * CloseCallback, which closes the window and records the answer. Execute reads that answer when
 * ShowDialog returns. If the user accepts, the selected item replaces the medication's orderable
 * item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using sydeLor.Model;
using sydeLor.Model.Medications;
using sydeLor.Views.Medications;
using MSC.VC.Common;
using CDACommon.Service.Message;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;

namespace sydeLor.ViewModel.Medications
{
	/// <summary>
	/// Offers formulary alternatives for a drug that is not in the formulary
	/// </summary>
	public class MedOIFormularyAlternativesViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
	{
		private readonly IList<string> _displayList = new List<string>();
		private readonly Dictionary<int, string> _lstChecks = new Dictionary<int, string>();
		private string _btnAcceptHeader = "";
		private bool _btnAcceptIsVisible = true;
		private string _btnCancelHeader = "";
		private bool _btnCancelIsVisible = true;
		private string _footer = "";
		private string _header = "";
		private KeyValuePair<int, string> _selectedItem;


		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public MedOIFormularyAlternativesViewModel(Window owner)
		{
			Owner = owner;
		}
		#endregion

		#region Properties

		public string ButtonAcceptHeader
		{
			get { return _btnAcceptHeader; }
			set
			{
				_btnAcceptHeader = value;
				NotifyPropertyChanged("ButtonAcceptHeader");
			}
		}

		public bool ButtonAcceptIsVisible
		{
			get { return _btnAcceptIsVisible; }
			set
			{
				_btnAcceptIsVisible = value;
				NotifyPropertyChanged("ButtonAcceptIsVisible");
				NotifyPropertyChanged("ShowButtons");
			}
		}

		public string ButtonCancelHeader
		{
			get { return _btnCancelHeader; }
			set
			{
				_btnCancelHeader = value;
				NotifyPropertyChanged("ButtonCancelHeader");
			}
		}

		public bool ButtonCancelIsVisible
		{
			get { return _btnCancelIsVisible; }
			set
			{
				_btnCancelIsVisible = value;
				NotifyPropertyChanged("ButtonCancelIsVisible");
				NotifyPropertyChanged("ShowButtons");
			}
		}

		/// <summary>
		/// Set by Execute before the dialog opens; Save passes true and Close passes false.
		/// </summary>
		public Action<bool> CloseCallback { get; set; }

		public ICommand CloseCommand
		{
			get
			{
				const string commandName = "CloseCommand";
				return GetCommand(commandName, _ => { CloseCallback?.Invoke(false); }, _ => true);
			}
		}

		public IList<string> DisplayList
		{
			get { return _displayList; }
		}

		/// <summary>The alternatives, number and name; the view's selection (SelectedItem) is one of them.</summary>
		public Dictionary<int, string> LstChecks
		{
			get { return _lstChecks; }
		}

		/// <summary>
		/// Footer
		/// </summary>
		public string Footer
		{
			get { return _footer; }
			set
			{
				_footer = value;
				NotifyPropertyChanged("Footer");
				NotifyPropertyChanged("FooterIsVisible");
			}
		}

		/// <summary>
		/// Derived from Footer, which is why the Footer setter also raises this property.
		/// </summary>
		public bool FooterIsVisible
		{
			get { return !string.IsNullOrEmpty(Footer); }
		}

		/// <summary>
		/// Header
		/// </summary>
		public string Header
		{
			get { return _header; }
			set
			{
				_header = value;
				NotifyPropertyChanged("Header");
				NotifyPropertyChanged("HeaderIsVisible");
			}
		}

		/// <summary>
		/// Is header visible
		/// </summary>
		public bool HeaderIsVisible
		{
			get { return !string.IsNullOrEmpty(Header); }
		}

		public ICommand SaveCommand
		{
			get
			{
				const string commandName = "SaveCommand";
				return GetCommand(commandName, _ => { CloseCallback?.Invoke(true); }, _ => true);
			}
		}

		/// <summary>
		/// Attribute: which amongst the items was selected
		/// </summary>
		public KeyValuePair<int, string> SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				NotifyPropertyChanged("SelectedItem");
			}
		}

		/// <summary>
		/// The button row stays shown while either button is visible; both visibility setters raise
		/// this property.
		/// </summary>
		public bool ShowButtons
		{
			get { return ButtonAcceptIsVisible || ButtonCancelIsVisible; }
		}
		#endregion

		/// <summary>
		/// With an empty list, only an informational message is shown: there is no dialog, and
		/// neither the medication nor AltChecked changes.
		/// </summary>
		public void Execute(MedicationModel medication, IList<string> list, bool invertSort = false)
		{
			var _return = true;
			if (list.Count == 0)
			{
				MessageService.InfoMessage("This drug is not in the formulary!\nThere are no formulary alternatives entered for this item.\nPlease consult with your pharmacy before ordering this item.", "No Formulary Alternatives");
			}
			else
			{
				//add sorted list to dictionary
				var sortDict = new List<KeyValuePair<string, int>>();
				var addedItems = new HashSet<string>();
				foreach (var item in list)
				{
					// The first piece of each entry becomes the ien (0 if it is not an integer),
					// and the second becomes the name.
					var ien = Utility.StrToIntDef(item.Piece(MFunctions.U), 0);
					var name = item.Piece(MFunctions.U, 2);
					// Only an exact repeat of the same ien and name is skipped. For example, the
					// entries (30, B), (10, A) and (30, B) give A then B, or B then A when
					// invertSort is set.
					if (addedItems.Add(ien + MFunctions.U + name))
						sortDict.Add(new KeyValuePair<string, int>(name, ien));
				}

				IOrderedEnumerable<KeyValuePair<string, int>> sortedPairs;
				if (invertSort) sortedPairs = sortDict.OrderByDescending(pair => pair.Value);
				else sortedPairs = sortDict.OrderBy(pair => pair.Value);
				// The alternatives are offered by number and name (LstChecks), the selection giving both.
				foreach (var pair in sortedPairs) _lstChecks.Add(pair.Value, pair.Key);

				Title = "Formulary Alternatives";
				Header = "The selected drug is not in the formulary.  Alternatives are:";
				Footer = "Do you wish to use the selected alternative instead?";
				ButtonAcceptHeader = "Yes";
				ButtonAcceptIsVisible = true;
				ButtonCancelHeader = "No";
				ButtonCancelIsVisible = true;

				var dlg = new AcceptOrderView();
				CloseCallback = save =>
				{
					dlg.Close();
					_return = save;
				};
				dlg.Context = this;
				dlg.ShowDialog(Owner);
				// _return starts as true and is only changed by CloseCallback, which closing the
				// window runs too; Yes without a selection takes nothing.
				if (_return && SelectedItem.Value != null)
				{
					medication.OrderableItem.Id = SelectedItem.Key;
					medication.OrderableItem.Str = SelectedItem.Value;
				}
				// Set after any dialog, whether or not the alternative was taken.
				medication.AltChecked = true;
			}
		}
	}
}
