/*
 * Holds one sign or symptom recorded for a patient, with its entry date, identifier, lock flag and
 * information source. The date is stored once in DateEntered and can be read or written as display
 * text or as a FileMan date string. Both setters parse their input back into DateEntered and set
 * the imprecise flag when only the month and year are known. Both getters rebuild their text from
 * DateEntered and that flag. ReactionType and Severity add nothing to CodeType.
 */
using System;
using System.Linq;
using System.Xml.Linq;        // Needed for XElement object
using System.Windows;
using MSC.VC.Common;
using MSC.VC.Model;

namespace sydeLor.Model.Allergies
{
    public class PatientSignSymptom
    {

        private bool _isImpreciseDate;
        private DateTime? _dateEntered;
        private string _ien;
        private bool _isLocked;
        private InformationSource _source;
        private string _symptom;

        public PatientSignSymptom()
        {
            IsLocked = false;
            IsImpreciseDate = false;

        }

        public PatientSignSymptom(bool isLocked)
        {
            IsLocked = isLocked;
            IsImpreciseDate = false;

        }

        public DateTime? DateEntered
        {
            get { return _dateEntered; }
            set { _dateEntered = value; }
        }
        

        public string DateEnteredText
        {
            get
            {
                string ret = "";
                if (DateEntered.HasValue)
                {
                    string sFormat;
                    if (IsImpreciseDate)
                        sFormat = "MMM yyyy";
                    else
                    {
                        sFormat = "MMM d, yyyy";
                        if (DateEntered.Value.TimeOfDay.TotalMinutes > 0)
                        {
                            if (DateEntered.Value.TimeOfDay.Seconds > 0)
                                sFormat += "@HH:mm:ss";
                            else
                                sFormat += "@HH:mm";
                        }
                    }

                    ret = DateEntered.Value.ToString(sFormat);
                }
                return ret;
            }
            // The setter accepts what the getter writes. It also accepts a zero day: "03/00/21"
            // becomes "03/01/21" and is marked imprecise. An 8-character month and year such as
            // "Mar 2021" becomes "Mar 1, 2021". If parsing fails, DateEntered and the flag keep
            // their earlier values.
            set
            {
                if (string.IsNullOrEmpty(value))
                    DateEntered = null;
                else
                {
                    bool changeImpreciseFlag = false;
                    string time = "";
                    if (value.Contains('@'))
                    {
                        var parts = value.Split('@');
                        value = parts[0];
                        time = parts[1];
                    }

                    if ((value.Length == 8 || value.Length == 10) && value.Contains("/00/"))
                    {
                        value = value.Replace("/00/", "/01/");
                        changeImpreciseFlag = true;
                    }
                    else if (value.Length == 8 && value.Contains(' '))
                    {
                        changeImpreciseFlag = true;
                        var parts = value.Split(' ');
                        value = parts[0] + "1, " + parts[1];
                    }
                    DateTime d;
                    if (DateTime.TryParse(value + (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(time) ? " " : "") + time, out d))
                    {
                        DateEntered = d;
                        // This is set after DateEntered, so a true flag also moves the parsed date
                        // to the first of its month at midnight.
                        IsImpreciseDate = changeImpreciseFlag;
                    }
                }
            }
        }

        public string DateEnteredFileManDateString
        {
            get
            {
                string ret = "";
                if (DateEntered.HasValue)
                {
                    ret = DateEntered.Value.ToFMDateTimeString();
                    // Keeps the first five characters and appends "00" in place of the day. Any
                    // time part is dropped as well.
                    if (IsImpreciseDate)
                        ret = ret.Substring(0, 5) + "00";
                }
                return ret;
            }
            set
            {
                // The flag is reset first, so a full date clears any earlier imprecise state.
                IsImpreciseDate = false;
                if (string.IsNullOrEmpty(value))
                    DateEntered = null;
                else
                {
                    // A value with a time part is always treated as a full date.
                    if (value.Contains('.'))
                    {
                        DateEntered = value.FMDateToDateTime();
                    }
                    else
                    {
                        // A trailing "00" day is parsed as day 01, so "3210300" is read as
                        // "3210301".
                        bool partialDate = value.EndsWith("00");   // If these ary the last two nums, it is a feature
                        if (partialDate)
                            DateEntered = (value.Substring(0, 5) + "01").FMDateToDateTime();
                        else
                            DateEntered = value.FMDateToDateTime();
                        // Writes the field rather than the property, because the day is already 1
                        // and the property setter's truncation would be redundant.
                        this._isImpreciseDate = partialDate;
                    }
                }
            }
        }

        public string IEN
        {
            get { return _ien; }
            set { _ien = value; }
        }

        /// <summary>
        /// Only the constructors set this flag.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return _isLocked;
            }
            private set
            {
                _isLocked = value;
            }
        }

        public bool IsImpreciseDate
        {
            get
            {
                return _isImpreciseDate;
            }

            // Setting this to true truncates DateEntered to the first of its month, so DateEntered
            // must already have a value.
            set
            {
                _isImpreciseDate = value;
                if (_isImpreciseDate)
                    DateEntered = new DateTime(DateEntered.Value.Year, DateEntered.Value.Month, 1);
            }
        }

        public InformationSource Source
        {
            get { return _source; }
            set { _source = value; }
        }

        public string Symptom
        {
            get { return _symptom; }
            set { _symptom = value; }
        }

        /// <summary>
        /// Joins the symptom, date text and source text with spaces. Trim removes the outer spaces
        /// left by empty parts at either end.
        /// </summary>
        public override string ToString()
        {
            string source = "";
            if (Source != null)
                source = Source.Str;
            string ret = string.Format("{0} {1} {2}", Symptom, DateEnteredText, source).Trim();            
            return ret;
        }

    }

    public class ReactionType : CodeType
    {
        public ReactionType() { }
    }

    public class Severity : CodeType
    {
        public Severity() { }
    }

}
