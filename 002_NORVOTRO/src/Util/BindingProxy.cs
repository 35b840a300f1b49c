/*
 * Holds one Data dependency property inside a Freezable. A Freezable placed in resources inherits
 * the DataContext, so elements outside the visual tree can reach that context by binding to the
 * proxy's Data.
 */
using System.Windows;

namespace NORVOTRO.Util
{
    public class BindingProxy : Freezable
    {
        #region Methods

        /// <summary>
        /// Freezable requires this override so that clones and frozen copies are created as the
        /// same type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion

        #region Properties

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        #endregion

        #region Fields

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        #endregion
    }
}
