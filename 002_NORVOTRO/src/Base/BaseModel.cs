/*
 * Base class that gives models change notification for WPF bindings. NotifyPropertyChanged raises
 * PropertyChanged with the given name. In DEBUG builds it first asserts that the name belongs to a
 * real public property of the object. The check is marked Conditional("DEBUG"), so release builds
 * drop both it and every call to it.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace NORVOTRO.Base
{
    public class BaseModel : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        [SuppressMessage("ReSharper", "DelegateSubtraction")]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            VerifyPropertyName(propertyName);

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            Debug.Assert(TypeDescriptor.GetProperties(this)[propertyName] != null,
                string.Format("Invalid property name: {0}", propertyName));
        }
    }
}
