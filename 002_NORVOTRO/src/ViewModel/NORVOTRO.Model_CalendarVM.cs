/*
 * Holds the date chosen in a date-picking dialog and keeps SelectedDate, DisplayDate and the
 * IPDate value ImpDate in step. Every assignment to ImpDate, including the one made by each
 * SelectedDate change, immediately invokes CloseCallback with the new value, so the owner hears
 * about every change and not only the save. AdjustValue accepts typed text, where "T" means today
 * and "T-n" means n days before today. SaveCommand passes the current ImpDate and CloseCommand
 * passes null.
 */
using System;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    public class CalendarVM : BaseViewModel
    {
        #region Properties

        private DateTime _selectedDate;
        private DateTime _displayDate;
        public Action<IPDate> CloseCallback { get; set; }
        private IPDate _impDate = new IPDate();
        private string _adjustValue = "";

        #endregion

        /// <summary>
        /// Runs before any CloseCallback can be assigned, so the ImpDate updates made through
        /// SelectedDate here reach no callback.
        /// </summary>
        public CalendarVM()
        {
            SelectedDate = DateTime.Today;
            SelectedDate = DateTime.Today;
            // DisplayDateEnd is set to today here, and nothing in this class changes it
            // afterwards.
            DisplayDateEnd = DateTime.Today;
            DisplayDate = DateTime.Today;
        }

        public DateTime DisplayDateEnd { get; set; }

        public IPDate ImpDate
        {
            get
            {
                
                return _impDate;
            }
            set
            {
                _impDate = value;
                NotifyPropertyChanged("ImpDate");
                // Fires on every assignment, so each SelectedDate change or typed date notifies
                // the owner through this setter.
                if (CloseCallback != null)
                {
                    CloseCallback(_impDate);
                }
            }
        }
        public string AdjustValue
        {
            get
            {
                return _adjustValue;
            }
            set
            {
                _adjustValue = value;
                // Parsing works on an upper-cased, trimmed copy, while the raw text is what is
                // stored and returned.
                var tt = _adjustValue.ToUpper().Trim();
                // Only input that starts with "T" is treated as shorthand; any other text goes
                // straight to IPDate.ToIPDate.
                if (tt.StartsWith("T"))
                {
                    // Splitting on '-' with empty entries removed turns "T - 3" into "T " and "
                    // 3", and both parts are trimmed below.
                    var vv = tt.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    if (tt.Length > 0)
                    {
                        vv[0] = vv[0].Trim();
                        if (vv[0] == "T")
                        {
                            ImpDate = IPDate.ToIPDate(System.DateTime.Now.ToShortDateString());
                            int k = 0;
                            if (vv.Length > 1)
                            {
                                // For "T-3", k is 3 and the date moves back three days from today.
                                // Text after the dash that is not an integer leaves the date at
                                // today.
                                if (int.TryParse(vv[1].Trim(), out k))
                                {
                                    ImpDate = ImpDate.IPAddDays(-1*k);
                                    // The display form of the computed date is written back into
                                    // AdjustValue, so the box shows a concrete date instead of the
                                    // shorthand. The calendar's selected and displayed dates
                                    // follow it.
                                    AdjustValue = ImpDate.Display;
                                    SelectedDate = ImpDate.DateTime;
                                    DisplayDate = ImpDate.DateTime;
                                }
                            }
                        }
                    }
                    else
                    {
                        ImpDate = ImpDate.IPAddDays(0);
                        AdjustValue = System.DateTime.Today.ToShortDateString();
                        SelectedDate = System.DateTime.Today;
                        DisplayDate = System.DateTime.Today;;
                    }

                }
                else
                ImpDate = IPDate.ToIPDate(tt);
                NotifyPropertyChanged("AdjustValue");
            }
        }
        public DateTime DisplayDate
        {
            get
            {
                return _displayDate;
            }
            set
            {
                _displayDate = value;
                NotifyPropertyChanged("DisplayDate");
            }
        }

        
        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                _selectedDate = value;
                // Each new selection is converted through its short date string into ImpDate,
                // which also fires CloseCallback.
                ImpDate = IPDate.ToIPDate(value.Date.ToShortDateString());
                
                NotifyPropertyChanged("SelectedDate");
            }
        }


        #region Commands

        public ICommand TodayCommand
        {
            get
            {
                return GetCommand("TodayCommand",
                    _ =>
                    {
                        // Resets the selection to today, which refreshes ImpDate through the
                        // SelectedDate setter; DisplayDate is not moved here.
                        SelectedDate = DateTime.Today;
                    },
                    _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                // Passes the current ImpDate, which may already have been reported by the ImpDate
                // setter.
                return GetCommand("SaveCommand",
                    _ =>
                    {
                        if ( CloseCallback != null)
                        {
                        CloseCallback(ImpDate);
                        }
                    },
                    _ => true);
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                    _ =>
                    {
                        if (CloseCallback != null)
                        {
                            CloseCallback(null);
                        }
                    },
                    _ => true);
            }
        }

        #endregion
    }
}
