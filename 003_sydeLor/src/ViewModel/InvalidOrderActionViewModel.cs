/*
 * Backs a dialog listing the orders an action will be taken on and the orders it is rejected for.
 * The constructor parses each raw order string into an OrderViewModel holding the order text and
 * an optional reason, and fills the two lists. It then sets AnAction, whose value drives the three
 * caption properties. Close and Save both only invoke CloseCallback, so the host decides what
 * ending the dialog means.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MSC.VC.Common;
using CDACommon.ViewModel;

namespace sydeLor.ViewModel
{
    public class InvalidOrderActionViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Splits one string on MFunctions.U: the first piece is the order text and the second,
        /// when present, is the reason. Example: a two-piece string gives both values, while a
        /// single piece leaves Reason null.
        /// </summary>
        public class OrderViewModel
        {
            public string Order { get; set; }

            public string Reason { get; set; }

            public OrderViewModel(string OrderData)
            {
                Order = MFunctions.Piece(OrderData, MFunctions.U, 1);
                if (MFunctions.PieceCount(OrderData, MFunctions.U) > 1)
                    Reason = MFunctions.Piece(OrderData, MFunctions.U, 2);
            }
        }

        #region ICloseCommandProvider
        public ICommand CloseCommand
        {
            get
            {
                // The can-execute delegate always returns true, so the command is never disabled.
                return GetCommand("CloseCommand", _ =>
                {
                    if (CloseCallback != null)
                    {
                        CloseCallback();
                    }
                }, _ => true);

            }
        }
        /// <summary>
        /// Set by the hosting view to close the dialog. While it is null, both commands do nothing.
        /// </summary>
        public Action CloseCallback { set; get; }
        #endregion

        #region ISaveCommandProvider
        public ICommand SaveCommand
        {
            get
            {
                // Runs the same body as CloseCommand and closes through CloseCallback.
                return GetCommand("SaveCommand", _ =>
                {
                    if (CloseCallback != null)
                    {
                        CloseCallback();
                    }
                }, _ => true);

            }
        }
        #endregion

        #region Private Properties
        private string _anAction = "";
        private List<OrderViewModel> _badOrders = new List<OrderViewModel>();
        private List<OrderViewModel> _goodOrders = new List<OrderViewModel>();
        #endregion

        #region Public Properties
        public String AnAction
        {
            get
            {
                return _anAction;
            }
            set
            {
                // Notifies the three derived captions so their bindings re-read the new wording.
                if (value != _anAction)
                {
                    //notify of the change
                    _anAction = value;
                    NotifyPropertyChanged("AcceptedCaption");
                    NotifyPropertyChanged("FormCaption");
                    NotifyPropertyChanged("RejectedCaption");
                }
            }
        }
        public List<OrderViewModel> BadOrders
        {
            get
            {
                return _badOrders;
            }
        }
        public List<OrderViewModel> GoodOrders
        {
            get
            {
                return _goodOrders;
            }
        }
        /// <summary>
        /// EV and MN are the only action codes with their own wording. Any other value, including
        /// the initial default, keeps the generic text. FormCaption and RejectedCaption repeat the
        /// same mapping, so adding a code means editing all three.
        /// </summary>
        public string AcceptedCaption
        {
            get
            {
                //replace the header
                string value = "The following order actions will be taken:";
                if (AnAction == "EV")
                    value = "You can change the release event for the following orders.";
                else if (AnAction == "MN")
                    value = "You can release the following orders to service.";
                return value;
            }
        }
        public string FormCaption
        {
            get
            {
                //replace the header
                string value = "Invalid Order Action";
                if (AnAction == "EV")
                    value = "Change Release Event";
                else if (AnAction == "MN")
                    value = "Release Order(s) To Service";
                return value;                
            }
        }
        public string RejectedCaption
        {
            get
            {
                //replace the header
                string value = "You cannot take this action on the following orders:";
                if (AnAction == "EV")
                    value = "You can not change the release event for the following orders.";
                else if (AnAction == "MN")
                    value = "You can not release the following orders to service.";
                return value;
            }
        }
        /// <summary>
        /// Computed from GoodOrders on every read. Later changes to that list raise no notification
        /// for this property.
        /// </summary>
        public Boolean ShowAcceptedGrid
        {
            get
            {
                return (GoodOrders.Count > 0);
            }
        }
        #endregion
 
        #region constructor
        /// <summary>
        /// badList and goodList must not be null because both are enumerated. Each entry becomes
        /// one OrderViewModel, in list order.
        /// </summary>
        public InvalidOrderActionViewModel(List<String> badList, List<String> goodList, string Action)
        {
            foreach (string tmp in badList)
            {
                String data = tmp;
                _badOrders.Add(new OrderViewModel(data));
            }
            foreach (string tmp in goodList)
            {
                String data = tmp;
                _goodOrders.Add(new OrderViewModel(data));
            }
            NotifyPropertyChanged("ShowAcceptedGrid");
            // Assigned through the property rather than the field, so the caption notifications
            // run.
            AnAction = Action;
        }
        #endregion

    }
}
