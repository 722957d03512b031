// Stand-in for TelneVia.Common's delegate commands: ICommand over an action and an optional can-execute check.
using System;
using System.Windows;
using System.Windows.Input;

namespace TelneVia.Common.Commands
{
    /// <summary>
    /// A command whose parameter is cast to T (null gives default(T)). Execute does not check CanExecute.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => canExecute == null || canExecute(parameter);

        public void Execute(T parameter) => execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(Cast(parameter));

        void ICommand.Execute(object parameter) => Execute(Cast(parameter));

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises CanExecuteChanged on the UI thread (directly when already there or when there is no application).
        /// </summary>
        public void RaiseCanExecuteChangedDispatched()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                RaiseCanExecuteChanged();
            }
            else
            {
                dispatcher.InvokeAsync(RaiseCanExecuteChanged);
            }
        }

        private static T Cast(object parameter) => parameter == null ? default : (T)parameter;
    }

    /// <summary>
    /// A command without a parameter.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
        }
    }
}
