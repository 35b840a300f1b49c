/*
 * Holds one education entry: its topic, date, provider, selected and saved flags, and public Code
 * and EDCVIEN fields. Most properties only store values. The mnemonic falls back to a short form
 * of the topic when none is set, and the constructor fills the date from the session host.
 */
using System;
using MSC.VC.Common;
namespace NORVOTRO.Model
{
    public class EducationRecord
    {
        private long _ien;
        private string _topic;
        private DateTime _date;
        private int _providerIen;
        private string _providerName;
        private string _edMneumonic = "";
        private bool _isSelected;
        private bool _isSaved;

        public string Code;

        public string EDCVIEN;

        public long IEN
        {
            get { return _ien; }
            set { _ien = value; }
        }

        public string Topic
        {
            get { return _topic; }
            set { _topic = value; }
        }

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public int ProviderIEN
        {
            get { return _providerIen; }
            set { _providerIen = value; }
        }

        public string ProviderName
        {
            get { return _providerName; }
            set { _providerName = value; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        /// <summary>
        /// An empty or null stored mnemonic yields Topic's first two characters plus "...", so
        /// "Diabetes" gives "Di...". In that case a null Topic, or one shorter than two characters,
        /// throws.
        /// </summary>
        public string EdMneumonic
        {
            // first two letters of topic
            get { return string.IsNullOrEmpty(_edMneumonic) ? Topic.Substring(0, 2) + "..." : _edMneumonic; }
            set { _edMneumonic = value; }
        }

        public bool IsSaved
        {
            get { return _isSaved; }
            set { _isSaved = value; }
        }

        /// <summary>The date of the education (Date).</summary>
        public DateTime EducationDate
        {
            get { return Date; }
            set { Date = value; }
        }

        public long ProblemIEN { get; set; }
        public int VisitIEN { get; set; }
        public string Description { get; set; }
        public string EducationType { get; set; }
        public string ComprehensionLevel { get; set; }
        public int PortionOfDuration { get; set; }
        public string ReadinessToLearn { get; set; }
        public string SNMD { get; set; }

        /// <summary>The topic as summaries name it: its text, trimmed.</summary>
        public string NormalizedTopic => (Topic ?? "").Trim();

        /// <summary>The topic with its subtopic mnemonic when it has its own, as summaries list it.</summary>
        public string MixedTypeSubtopicDisplayText => string.IsNullOrEmpty(_edMneumonic) ? NormalizedTopic : NormalizedTopic + " (" + _edMneumonic + ")";

        public EducationRecord()
        {
            Date = VCInit.VCSession().HostDateTime;
        }

    }
}
