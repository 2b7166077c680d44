/*
 * Abstract base that gives view models a PropertyChanged event and a helper to raise it by
 * property name.
 */
using System.ComponentModel;

namespace Flex.Desktop.Addin.ViewModels
{
    public abstract class MvvmBase : INotifyPropertyChanged
    {

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region Protected Mothods
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
