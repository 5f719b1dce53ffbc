using System;
using System.ComponentModel;
using System.Windows;
using SeldaLor;
using EcResources.Language;
using EcViewResources;

namespace EcViewModel
{
    /// <summary>
    /// Base class of all view models: change notification, language and icon access, activation,
    /// refresh, device notifications, close request and dispose.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private Visibility _visibility = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the view model asks its view to close.
        /// </summary>
        public event EventHandler RequestClose;

        public EcLanguageManager LangMan
        {
            get { return EcLanguageManager.Instance; }
        }

        public EcIconManager IconManager
        {
            get { return EcIconManager.Instance; }
        }

        public bool IsDisposing { get; private set; }

        public virtual string DisplayName { get; protected set; }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility == value)
                    return;
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnRequestClose()
        {
            EventHandler handler = RequestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the view of this view model becomes the active one.
        /// </summary>
        public virtual void OnActivation()
        {
        }

        /// <summary>
        /// Called when the device asks for its data to be shown again.
        /// </summary>
        public virtual void OnRefresh()
        {
        }

        public virtual void Refresh()
        {
            OnRefresh();
        }

        public virtual void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
        }

        public void OnGenericDeviceNotification(NotificationCode code, object data, string[] msgs)
        {
            OnGenericDeviceNotification(code, data, msgs != null ? string.Join(Environment.NewLine, msgs) : null);
        }

        public void Dispose()
        {
            if (IsDisposing)
                return;
            IsDisposing = true;
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
