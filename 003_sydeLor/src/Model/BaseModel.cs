/*
 * Gives models property-change notification for data binding; subclasses call
 * NotifyPropertyChanged with the changed property's name.
 */
using System.ComponentModel;

namespace sydeLor.Model
{
    /// <summary>
    /// Base Model
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
