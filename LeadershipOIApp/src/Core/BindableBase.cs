using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LeadershipOIApp.Core
{
    /// <summary>
    /// Base of the view models and bound models: raises PropertyChanged for the properties that
    /// go through SetProperty.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Protected methods

        /// <summary>
        /// Values are compared with the default equality of T; an equal value leaves the field
        /// alone, raises nothing and returns false.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            this.OnPropertyChanged(propertyName);

            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
