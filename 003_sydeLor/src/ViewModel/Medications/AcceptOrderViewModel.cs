/*
 * Runs the order-check dialog. Execute reads each check entry's third piece as an ien and its
 * fourth as a display name, drops exact duplicates, orders the names by ien and shows them in an
 * AcceptOrderView bound to this object. The Accept and Cancel buttons reach CloseCallback through
 * SaveCommand and CloseCommand. The callback closes the window, and its flag becomes Execute's
 * return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using sydeLor.Model.Medications;
using sydeLor.Views.Medications;
using MSC.VC.Common;
using CDACommon.Service.Message;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;

namespace sydeLor.ViewModel.Medications
{
	public class AcceptOrderViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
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

		public AcceptOrderViewModel(Window owner)
		{
			Owner = owner;
			// The title is set here so it is present before Execute runs; Execute sets the same
			// text again.
			Title = "Order Checking - Source: Veterans Health Administration";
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
		/// Assigned by Execute; true means the order was accepted, false means it was cancelled or
		/// closed.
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

		public bool FooterIsVisible
		{
			get { return !string.IsNullOrEmpty(Footer); }
		}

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

		public bool HeaderIsVisible
		{
			get { return !string.IsNullOrEmpty(Header); }
		}

		/// <summary>
		/// Exposes the checks dictionary directly; nothing in this class fills it.
		/// </summary>
		public Dictionary<int, string> LstChecks
		{
			get { return _lstChecks; }
		}

		public ICommand SaveCommand
		{
			get
			{
				const string commandName = "SaveCommand";
				return GetCommand(commandName, _ => { CloseCallback?.Invoke(true); }, _ => true);
			}
		}

		public KeyValuePair<int, string> SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				NotifyPropertyChanged("SelectedItem");
			}
		}

		public bool ShowButtons
		{
			get { return ButtonAcceptIsVisible || ButtonCancelIsVisible; }
		}
		#endregion

		
		/// <summary>
		/// Returns true when the list is empty without showing anything. Otherwise it returns the
		/// user's choice from the dialog.
		/// </summary>
		public bool Execute(IList<string> ocList, bool invertSort = false)
		{
			var _return = true;
			

			if (ocList.Count > 0)
			{
				Title = "Order Checking - Source: Veterans Health Administration";
				
				var sortDict = new List<KeyValuePair<string, int>>();
				var addedItems = new HashSet<string>();

				foreach (var item in ocList)
				{
					// A third piece that is missing or not numeric parses as 0, so all such
					// entries sort together at the low end.
					var ien = Utility.StrToIntDef(item.Piece(MFunctions.U, 3), 0);
					var name = item.Piece(MFunctions.U, 4);
					// The HashSet key joins ien and name, so the same name under two iens is two
					// distinct keys.
					if (addedItems.Add(ien + MFunctions.U + name))
						sortDict.Add(new KeyValuePair<string, int>(name, ien));
				}

				IOrderedEnumerable<KeyValuePair<string, int>> sortedPairs;
				if (invertSort) sortedPairs = sortDict.OrderByDescending(pair => pair.Value);
				else sortedPairs = sortDict.OrderBy(pair => pair.Value);
				// As in the formulary dialog, names are appended to whatever the list already
				// holds.
				foreach (var pair in sortedPairs)
				{
					_displayList.Add(pair.Key);
				}

				Title = "Order Checking - Source: Veterans Health Administration";
				Header = "Order";
				// An empty footer makes FooterIsVisible false, which hides the footer area.
				Footer = "";
				ButtonAcceptHeader = "Accept Order";
				ButtonAcceptIsVisible = true;
				ButtonCancelHeader = "Cancel Order";
				ButtonCancelIsVisible = true;

				var dlg = new AcceptOrderView();
				CloseCallback = save =>
				{
					dlg.Close();
					_return = save;
				};

				dlg.DataContext = this;
				// Execute blocks here until the window closes; _return keeps its initial true
				// unless CloseCallback ran.
				dlg.ShowDialog(Owner);
			}
			return _return;
		}
	}
}
