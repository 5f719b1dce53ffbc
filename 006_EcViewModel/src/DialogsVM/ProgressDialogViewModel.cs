using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using EcEniEngine;
using EcResources.Logger;
using EcViewModel.DialogService;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Runs an action on a worker thread (STA, as printing builds WPF controls there) while a modal
    /// progress dialog is shown; the engine reports progress and asks for cancellation through
    /// EcProgress.Current.
    /// </summary>
    public class ProgressDialogViewModel : ViewModelBase
    {
        private readonly ProgressAdapter _progress;
        private RelayCommand _cancelCommand;
        private int _percent;
        private volatile bool _cancelled;

        public ProgressDialogViewModel(string text, bool canCancel, bool showProgress)
        {
            Text = text;
            CanCancel = canCancel;
            ShowProgress = showProgress;
            _progress = new ProgressAdapter(this);
        }

        public string Text { get; private set; }

        public bool CanCancel { get; private set; }

        /// <summary>
        /// False shows a running bar without a percentage.
        /// </summary>
        public bool ShowProgress { get; private set; }

        public int Percent
        {
            get { return _percent; }
            private set
            {
                if (_percent == value)
                    return;
                _percent = value;
                OnPropertyChanged("Percent");
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(param => _cancelled = true, param => CanCancel && !_cancelled)); }
        }

        /// <summary>
        /// Returns false when the action threw or the user cancelled. An exception carrying an exit
        /// code (ExitCodeUtility.CheckExitCode) is thrown again once the dialog has closed.
        /// </summary>
        public bool Run(object ownerViewModel, Action action)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            EcProgress previous = EcProgress.Current;
            EcProgress.Current = _progress;
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    dispatcher.BeginInvoke(new Action(OnRequestClose));
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            try
            {
                if (thread.IsAlive)
                {
                    ServiceLocator.Resolve<IDialogService>().ShowDialog(ownerViewModel, this);
                }
                thread.Join();
            }
            finally
            {
                EcProgress.Current = previous;
            }

            if (error != null)
            {
                LogManager.GlobalLogger.LogException("ProgressDialogViewModel.Run('" + Text + "')", error);
                if (ExitCodeUtility.CheckExitCode(error))
                    ExceptionDispatchInfo.Capture(error).Throw();
                return false;
            }
            return !_cancelled;
        }

        private void SetPercent(int percent, Dispatcher dispatcher)
        {
            dispatcher.BeginInvoke(new Action(() => Percent = Math.Max(0, Math.Min(100, percent))));
        }

        private class ProgressAdapter : EcProgress
        {
            private readonly ProgressDialogViewModel _owner;
            private readonly Dispatcher _dispatcher;
            private int _start;
            private int _end = 100;

            public ProgressAdapter(ProgressDialogViewModel owner)
            {
                _owner = owner;
                _dispatcher = Dispatcher.CurrentDispatcher;
            }

            public override void UseProgress(int start, int end)
            {
                _start = start;
                _end = end;
            }

            public override bool SetProgress(int value)
            {
                int range = _end - _start;
                _owner.SetPercent(range <= 0 ? 0 : (value - _start) * 100 / range, _dispatcher);
                return !_owner._cancelled;
            }

            public override bool UpdateProgress()
            {
                return !_owner._cancelled;
            }

            public override bool CancelPressed()
            {
                return _owner._cancelled;
            }

            public override void EnableLongTimeNotification()
            {
                // The dialog shows no separate notice for long work.
            }
        }
    }

    public static class ProgressDialogViewModelHelper
    {
        /// <summary>
        /// Shows the progress dialog with the text while the action runs. canCancel offers the
        /// cancel button, showProgress a percentage bar.
        /// </summary>
        public static bool Show(object ownerViewModel, string text, Action action, bool canCancel = false, bool showProgress = false)
        {
            return new ProgressDialogViewModel(text, canCancel, showProgress).Run(ownerViewModel, action);
        }
    }
}
