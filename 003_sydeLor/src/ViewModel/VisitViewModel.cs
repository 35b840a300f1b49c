/*
 * Holds one visit as plain stored properties: an id, a Select flag, a date, a location, a status
 * and a display string. GetVisitInfo builds a short summary from two of them.
 */
using System;

namespace sydeLor.ViewModel
{
    public class VisitViewModel
    {
        private string _visitIen;
        private bool _select;
        private DateTime _date;
        private string _location;
        private string _status;
        private string _visitString;
        public string VisitIen
        {
            get { return _visitIen; }
            set { _visitIen = value; }
        }

        public bool Select
        {
            get { return _select; }
            set { _select = value; }
        }

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }


        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string VisitString
        {
            get { return _visitString; }
            set { _visitString = value; }
        }

        /// <summary>
        /// Builds the text solely from Date and Location. string.Concat turns Date into its
        /// current-culture text and treats a null Location as empty, so the result then ends in
        /// "Location: ".
        /// </summary>
        public string GetVisitInfo(string xmlContent)
        {
            return string.Concat("Visit: ", Date, " Location: ", Location);
        }
    }
}
