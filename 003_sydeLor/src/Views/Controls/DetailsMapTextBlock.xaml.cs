/*
 * Renders a map of label/value pairs as plain text in which every value starts in the same column,
 * one past the widest label, and long values wrap under that column. Text is built on a
 * DataContext change, again when the control's width in characters changes, and when the view
 * model raises DetailTextChanged. The width in characters comes from one character width, measured
 * once and shared by all instances. The last computed width is kept so a resize that leaves it
 * unchanged does no rebuild.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using sydeLor.ViewModel;

namespace sydeLor.Views.Controls
{
    /// <summary>
    /// spacing and line wrapping for details map text regardless of line length
    /// handles spacing so that the detail value will start after the longest detail label (aligns text by widest label)
    /// </summary>

    public partial class DetailsMapTextBlock
    {
        /// <summary>
        /// Extra columns added after the longest label so values never touch their labels.
        /// </summary>
        public const int KEY_VALUE_SEPARATION = 2;

        private const char NBSP = '\x00A0';

        /// <summary>
        /// Pixels taken off the usable width before converting it to characters.
        /// </summary>
        private int WRAP_PADDING = 15;
        /// <summary>
        /// Extra indent of wrapped continuation lines beyond the value column.
        /// </summary>
        public const int TEXT_WRAP_PADDING = 2;

        /// <summary>
        /// Starts at 0, so the first build, from a DataContext change, falls under the no-wrap rule
        /// in _buildRowDetails until a resize computes a real width.
        /// </summary>
        private int _lastCharsBeforeWrap;

        /// <summary>
        /// Static, so the first instance's font sets the width used by every instance.
        /// </summary>
        private static double _charWidth;

        private bool _pauseResizeHandling;

        private DetailViewModel _vm;

        #region Constructor
        public DetailsMapTextBlock()
        {
            InitializeComponent();
            this.DataContextChanged += _detailsMapTextBlock_DataContextChanged;
            this.SizeChanged += _detailsMapTextBlock_SizeChanged;
        }

        /// <summary>
        /// Builds the whole text. Example: keys "Name" and "Reaction:" become "Name:" and
        /// "Reaction:", longestKey = 9 + 2 = 11, and each label is padded to 11 characters. Returns
        /// an empty string when nothing has a value.
        /// </summary>
        private static string _buildRowDetails(Dictionary<string, string> rows, int maxWidth)
        {
            if (rows == null || rows.Count == 0)
                return string.Empty;
            // remove empty values, add colon to labels
            var rowsToProcess = rows.Where(x => !string.IsNullOrEmpty(x.Value))
                .Select(x => x.Key.EndsWith(":") ? x : new KeyValuePair<string, string>(x.Key + ":", x.Value)).ToArray();

            if (rowsToProcess.Length == 0)
                return string.Empty;

            //get longest key length
            int longestKey = rowsToProcess.Max(x => x.Key.Length) + KEY_VALUE_SEPARATION;

            var sb = new StringBuilder(rowsToProcess.Sum(x => x.Key.Length) + rowsToProcess.Sum(x => x.Value.Length) + 100);

            // we have to rebuild, wrapping at the specificed width, using padding to adjust indent of values
            foreach (KeyValuePair<string, string> kvp in rowsToProcess)
            {
                string label = kvp.Key.PadRight(longestKey, ' ');
                string value = _cleanValue(kvp.Value);
                // No wrap when the row fits, or when maxWidth is below longestKey + 3, e.g. 0
                // before the first resize, so a tiny width never produces a value column narrower
                // than three characters.
                if (label.Length + value.Length <= maxWidth || maxWidth < longestKey + 3)
                {
                    // DO NOT NEED TO Wrap Text
                    sb.AppendLine(label + value);
                }
                else
                {
                    // YES NEED TO Wrap Text now perform wrapping manually and build
                    string padding = new string(NBSP, longestKey + TEXT_WRAP_PADDING);
                    // Example: maxWidth 30 and longestKey 11 give 19 characters per value line,
                    // and the floor below keeps at least 10.
                    int lineWidth = maxWidth - longestKey;

                    lineWidth = Math.Max(lineWidth, 10);

                    var lines = new List<string>();
                    while (value.Length > 0)
                    {
                        if (value.Length <= lineWidth)
                        {
                            lines.Add(value);
                            break;
                        }

                        // The loop only reaches here when value is longer than lineWidth, so
                        // lineWidth is a valid start index for this backward search, which finds
                        // the last break character at or before it.
                        int breakAt = value.LastIndexOfAny(new[] { ' ', '-', '\t', '\r', '\n' }, lineWidth);
                        if (breakAt == -1)
                        {
                            breakAt = lineWidth;
                        }
                        // A break at index 0 would give an empty piece and leave value unchanged,
                        // looping forever, so a hard cut at lineWidth is used instead.
                        if (breakAt == 0)
                            breakAt = lineWidth;
                        
                        lines.Add(value.Substring(0, breakAt).Trim());
                        value = value.Substring(breakAt).Trim();
                    }

                    sb.Append(label);
                    sb.AppendLine(lines[0]);
                    for (int i = 1; i < lines.Count; i++)
                    {
                        sb.Append(padding);
                        sb.AppendLine(lines[i]);
                    }
                    // A blank line follows any wrapped entry to set it apart from the next label.
                    if (lines.Count > 1)
                        sb.AppendLine();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Collapses newlines, returns and tabs into single spaces so the wrapping loop only sees
        /// spaces and hyphens as break points.
        /// </summary>
        private static string _cleanValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";

            value = value.Replace('\n', ' ')
                .Replace('\r', ' ')
                .Replace('\t', ' ');

            while (value.Contains("  "))
                value = value.Replace("  ", " ");

            return value.Trim();
        }
        #endregion

        #region Event Handlers - WPF
        /// <summary>
        /// Moves the DetailTextChanged subscription from the old view model to the new one, so an
        /// old model no longer triggers rebuilds.
        /// </summary>
        void _detailsMapTextBlock_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_vm != null)
                _vm.DetailTextChanged -= _vm_DetailTextChanged;

            _vm = (DetailViewModel)e.NewValue;
            if (_vm == null)
                return;

            _vm.DetailTextChanged += _vm_DetailTextChanged;

            txtDetails.Text = _buildRowDetails(_vm.RowDetailMap, this._lastCharsBeforeWrap);
        }

        void _detailsMapTextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_vm == null
                || _pauseResizeHandling
                || this.Visibility != Visibility.Visible)
                return;

            // Ignores widths outside 0 to 10000 pixels.
            if (this.ActualWidth < 0d || this.ActualWidth > 10000)
                return;

            _recalculateText();
        }
        #endregion

        #region private
        void _recalculateText()
        {
            _setCharWidth();

            // Example: ActualWidth 415, no padding and a character width of 8 give floor((415 -
            // 15) / 8) = 50 characters.
            var maxWidth = (int)Math.Floor((this.ActualWidth - this.Padding.Left - this.Padding.Right - this.WRAP_PADDING) / _charWidth);

            if (maxWidth == _lastCharsBeforeWrap)
                return;

            this._lastCharsBeforeWrap = maxWidth;
            txtDetails.Text = _buildRowDetails(_vm.RowDetailMap, maxWidth);
        }

        private void _setCharWidth()
        {
            if (_charWidth != 0)
                return;

            // Half the width of "AA" serves as an average character width for the current font.
            FormattedText test = new FormattedText("AA",
                                                CultureInfo.CurrentCulture,
                                                FlowDirection.LeftToRight,
                                                new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                                                this.FontSize, System.Windows.Media.Brushes.Black,
                                                new System.Windows.Media.NumberSubstitution(), 1);

            _charWidth = test.Width / 2;
        }

        void _vm_DetailTextChanged(object sender, EventArgs e)
        {
            // The flag blocks SizeChanged handling while this rebuild runs.
            this._pauseResizeHandling = true;

            _recalculateText();
            txtDetails.Text = _buildRowDetails(_vm.RowDetailMap, this._lastCharsBeforeWrap);

            this._pauseResizeHandling = false;
        }
        #endregion
    }
}
