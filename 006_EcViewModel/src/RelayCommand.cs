using System;
using System.Windows.Input;
using EcResources.Logger;
using EcEniEngine;

namespace EcViewModel {
    /// <summary>
    /// Command that relays execution to delegates.
    /// </summary>
    /// <remarks>
    /// Responsibility
    /// <list type="bullet">
    /// <item><description>Encapsulates a command (delegate).</description></item>
    /// </list>
    /// </remarks>
    public class RelayCommand : ICommand {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// RelayCommand
        /// </summary>
        /// <param name="execute"></param>
        public RelayCommand(Action<object> execute) :
            this(execute, null) {
        }

        /// <summary>
        /// RelayCommand
        /// </summary>
        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute) {
            // When the assertion reports a failure, construction stops early and _execute stays
            // null.
            if (InternalError.AssertArgument(execute != null, "RelayCommand: execute is null.")) {
                return;
            }

            EcPerfMon.SetMethodName(this, "RelayCommand", 3);
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Check for execute command
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter) {
            // A command without a predicate can always execute.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Check for execute command depending on requery
        /// </summary>
        public event EventHandler CanExecuteChanged {
            // Hooked to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own
            // input events. A view model that changes state elsewhere must request a requery.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Command execution
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter) {
            // The delegate runs between Enter and Leave, so its time is attributed to this
            // command.
            EcPerfMon.Enter(this);
            _execute(parameter);
            EcPerfMon.Leave();
        }
    }
}
