/*
 * A view model drives a modal dialog that lists order checks and lets the user accept or cancel
 * the order. Execute splits each entry on MFunctions.U, taking piece 3 as a priority and piece 4
 * as the text. It drops repeated entries, sorts the rest by priority into DisplayList, sets the
 * labels and then shows AcceptOrderView with this object as its DataContext. SaveCommand and
 * CloseCommand both go through CloseCallback, which Execute sets so that it closes the dialog and
 * records the answer. The derived visibility properties are refreshed by the setters they depend
 * on.
 */
using sydeLor.ClassModels;
using sydeLor.Views.Medications;
using FENLEVEL.VC.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace sydeLor.ViewModel.Medications
{
    public class AcceptOrderViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        KeyValuePair<int, string> _selectedItem;

        string _btnAcceptHeader = "";
        bool _btnAcceptIsVisible = true;
        string _btnCancelHeader = "";
        bool _btnCancelIsVisible = true;

        public string ButtonAcceptHeader
        {
            get { return _btnAcceptHeader; }
            set { _btnAcceptHeader = value; NotifyPropertyChanged("ButtonAcceptHeader"); }
        }

        public bool ButtonAcceptIsVisible
        {
            get { return _btnAcceptIsVisible; }
            // ShowButtons is computed from both visibility flags, so each flag's setter must also
            // raise its change notification.
            set { _btnAcceptIsVisible = value; NotifyPropertyChanged("ButtonAcceptIsVisible"); NotifyPropertyChanged("ShowButtons"); }
        }

        public string ButtonCancelHeader
        {
            get { return _btnCancelHeader; }
            set { _btnCancelHeader = value; NotifyPropertyChanged("ButtonCancelHeader"); }
        }

        public bool ButtonCancelIsVisible
        {
            get { return _btnCancelIsVisible; }
            set { _btnCancelIsVisible = value; NotifyPropertyChanged("ButtonCancelIsVisible"); NotifyPropertyChanged("ShowButtons"); }
        }

        public Action<bool> CloseCallback { get; set; }

        readonly Dictionary<int, string> _lstChecks = new Dictionary<int, string>();

        public Dictionary<int, string> LstChecks
        {
            get { return _lstChecks; }
        }

        /// <summary>
        /// Execute appends to this list without clearing it, so calling Execute again on the same
        /// instance keeps the earlier lines.
        /// </summary>
        readonly IList<string> _displayList = new List<string>();

        public IList<string> DisplayList
        {
            get { return _displayList; }
        }

        string _footer = "";

        public string Footer
        {
            get { return _footer; }
            set { _footer = value; NotifyPropertyChanged("Footer"); NotifyPropertyChanged("FooterIsVisible"); }
        }

        public bool FooterIsVisible
        {
            get { return !String.IsNullOrEmpty(Footer); }
        }

        string _header = "";

        public string Header
        {
            get { return _header; }
            set { _header = value; NotifyPropertyChanged("Header"); NotifyPropertyChanged("HeaderIsVisible"); }
        }

        public bool HeaderIsVisible
        {
            get { return !String.IsNullOrEmpty(Header); }
        }

        public KeyValuePair<int, string> SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; NotifyPropertyChanged("SelectedItem"); }
        }

        public bool ShowButtons
        {
            // With Accept hidden and Cancel shown, this gives false || true = true, so the button
            // row stays visible.
            get { return  ButtonAcceptIsVisible || ButtonCancelIsVisible;  }
        }

        public AcceptOrderViewModel(Window owner)
        {
            Owner = owner;
            Title = "Order Checking - Source: Veterans Health Administration";
        }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand(
                    "CloseCommand",
                    _ =>
                    {
                        // CloseCallback stays null until Execute assigns it, so before that the
                        // command does nothing.
                        if (CloseCallback != null)
                            CloseCallback(false);
                    },
                    _ => true);
            }
        }

        /// <summary>
        /// An empty list skips the dialog and returns true. Otherwise the result is whatever the
        /// command that closed the dialog passed to CloseCallback.
        /// </summary>
        public bool Execute(IList<string> ocList, bool invertSort = false)
        {
            bool ret = true;

            if (ocList.Count > 0)
            {
                Title = "Order Checking - Source: Veterans Health Administration";

                var dict = new List<KeyValuePair<string, int>>();
                var idSet = new HashSet<string>();
                foreach (var oc in ocList)
                {
                    // A priority piece that does not parse is converted with 0 passed as the
                    // default.
                    var priority = Utility.StrToIntDef(MFunctions.Piece(oc, MFunctions.U, 3), 0);
                    var checkString = MFunctions.Piece(oc, MFunctions.U, 4);

                    // An entry is dropped only when both its priority and its text match an
                    // earlier one.
                    if (idSet.Add($"{priority}{MFunctions.U}{checkString}"))
                        dict.Add(new KeyValuePair<string, int>(checkString, priority));
                }

                // OrderBy and OrderByDescending are stable, so entries with equal priority keep
                // their input order. For example, priorities 2, 1, 2 ascending give 1, 2, 2, and
                // the two 2s stay in their original order.
                var sortOrder = invertSort ? dict.OrderByDescending(pair => pair.Value) : dict.OrderBy(pair => pair.Value);
                foreach (var pair in sortOrder)
                    _displayList.Add(pair.Key);

                Title = "Order Checking - Source: Veterans Health Administration";
                Header = "Order";
                Footer = "";
                ButtonAcceptHeader = "Accept Order";
                ButtonAcceptIsVisible = true;
                ButtonCancelHeader = "Cancel Order";
                ButtonCancelIsVisible = true;

                var dlg = new AcceptOrderView();

                // The lambda captures ret, so a command that fires while the dialog is open sets
                // the value that Execute returns.
                CloseCallback = save =>
                {
                    dlg.Close();
                    ret = save;
                };

                dlg.DataContext = this;
                // The return below reads ret after this call, so it depends on this call not
                // returning until the dialog has closed.
                dlg.ShowDialog(Owner);
            }

            return ret;
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand(
                    "SaveCommand",
                    _ =>
                    {
                        // Passing true makes Execute return true, meaning the order was accepted.
                        // CloseCommand passes false instead.
                        if (CloseCallback != null)
                            CloseCallback(true);
                    },
                    _ => true);
            }
        }
    }
}
