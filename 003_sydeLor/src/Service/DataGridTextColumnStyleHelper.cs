/*
 * Defines a WPF element whose only content is one Style-valued dependency property, so a Style can
 * be set or bound on it and read back.
 */
using System.Windows;

namespace sydeLor.Service
{
    /// <summary>
    /// Reference: http://stackoverflow.com/questions/5866099/bind-style-property-for-specific-datagridtextcolumn-cell-in-wpf-4-0
    /// </summary>
    public class DataGridTextColumnStyleHelper : FrameworkElement
    {
        #region Style Context DP + CLR P
        public Style ElementStyle
        {
            get { return (Style)GetValue(ElementStyleProperty); }
            set { SetValue(ElementStyleProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default is null and no change callback runs; the
        /// name must stay "ElementStyle" to match the wrapper, since XAML and bindings find the
        /// property by that name.
        /// </summary>
        public static readonly DependencyProperty ElementStyleProperty =
        DependencyProperty.Register("ElementStyle", typeof(Style), typeof(DataGridTextColumnStyleHelper));
        #endregion
    }
}
