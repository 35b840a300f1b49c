/*
 * Holds one patient sign or symptom whose entry date may be imprecise, meaning only month and year
 * are known. The date can be read and written as display text or as a FileMan date string. Both
 * setters parse into DateEntered and set the imprecise flag, which snaps the date to the first of
 * its month, so the date must be assigned before the flag.
 */
using System;
using System.Linq;
using MSC.VC.Common;

namespace sydeLor.Model
{
    public class PatientSignSymptom
    {
        DateTime? _dateEntered;
        public DateTime? DateEntered { get { return _dateEntered; } set { _dateEntered = value; } }

        public string DateEnteredText
        {
            get
            {
                string enteredDateText = "";

                if (DateEntered != null)
                {
                    String appendText;
                    // Imprecise dates show month and year only, e.g. "Mar 2020"; otherwise a
                    // nonzero time follows a literal @, with seconds only when nonzero, e.g. "Mar
                    // 5, 2020@09:30".
                    if (IsImpreciseDate)
                        appendText = "MMM yyyy";
                    else
                    {
                        appendText = "MMM d, yyyy";
                        if (DateEntered.Value.TimeOfDay.TotalMinutes > 0)
                            if (DateEntered.Value.TimeOfDay.Seconds > 0)
                                appendText += "@HH:mm:ss";
                            else
                                appendText += "@HH:mm";
                    }
                    enteredDateText = DateEntered.Value.ToString(appendText);
                }
                return enteredDateText;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    _dateEntered = null;
                else
                {
                    bool isImpreciseDate = false;
                    string datePart, timePart;
                    datePart = ""; timePart = "";
                    if (value.Contains('@'))
                    {
                        string[] dateTimeParts = value.Split('@');
                        datePart = dateTimeParts[0];
                        timePart = dateTimeParts[1];
                    }
                    else
                        datePart = value;

                    // A zero day such as "03/00/2020" becomes "03/01/2020", and an eight-character
                    // "Mar 2020" becomes "Mar 1, 2020"; both mark the date imprecise.
                    if ((datePart.Length == 8 || datePart.Length == 10) && datePart.Contains("/00/"))
                    {
                        datePart = datePart.Replace("/00/", "/01/");
                        isImpreciseDate = true;
                    }
                    else if (datePart.Length == 8 && datePart.Contains(' '))
                    {
                        isImpreciseDate = true;
                        string[] dateParts = datePart.Split(' ');
                        datePart = dateParts[0] + "1, " + dateParts[1];
                    }

                    DateTime lDateEntered;

                    // If parsing fails, the date and flag keep their previous values.
                    if (DateTime.TryParse(datePart + ((!string.IsNullOrEmpty(datePart) && !string.IsNullOrEmpty(timePart)) ? " " : "") + timePart, out lDateEntered))
                    {
                        DateEntered = lDateEntered;
                        IsImpreciseDate = isImpreciseDate;
                    }
                }
            }
        }

        public string DateEnteredFileManDateString
        {
            get
            {
                string dateStr = "";
                if (DateEntered != null)
                {
                    dateStr = DateEntered.Value.DateToFMDateStr();
                    // Imprecise dates keep the first five characters, the year and month, and
                    // write the day as 00, e.g. 3200315 becomes 3200300.
                    if (IsImpreciseDate)
                        dateStr = dateStr.Substring(0, 5) + "00";
                }
                return dateStr;
            }
            set
            {
                IsImpreciseDate = false;
                // An empty value clears the date; a value with a dot carries a time and is always
                // precise.
                if (string.IsNullOrEmpty(value))
                    _dateEntered = null;
                else if (value.Contains('.'))
                    DateEntered = value.FMDateStrToDate();
                else
                {
                    // A day of 00 is parsed as day 01 and marks the date imprecise.
                    bool isImpreciseDate = value.EndsWith("00");
                    if (isImpreciseDate)
                        DateEntered = (value.Substring(0, 5) + "01").FMDateStrToDate();
                    else
                        DateEntered = value.FMDateStrToDate();

                    // Writes the field directly, skipping the property setter's snap to day 1,
                    // which the parsed day 01 already meets.
                    _isImpreciseDate = isImpreciseDate;
                }
            }
        }

        public string IEN { get; set; }

        public bool IsLocked { get; private set; }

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


        bool _isImpreciseDate = false;
        public bool IsImpreciseDate
        {
            get
            {
                return _isImpreciseDate;
            }
            set
            {
                _isImpreciseDate = value;
                // Snapping drops the day and time, e.g. 2020-03-15 09:30 becomes 2020-03-01 00:00;
                // DateEntered must not be null here.
                if (_isImpreciseDate)
                    DateEntered = new DateTime(DateEntered.Value.Year, DateEntered.Value.Month, 1);
            }
        }

        public InformationSource Source { get; set; }

        public string Symptom { get; set; }

        public override string ToString()
        {
            string strSourceStr = "";
            if (Source != null) strSourceStr = Source.Str;

            // Trim removes only outer spaces, so an empty date text between symptom and source
            // leaves a double space.
            string displayValue = string.Format("{0} {1} {2}", Symptom, DateEnteredText, strSourceStr).Trim();
            return displayValue;
        }
    }
}
