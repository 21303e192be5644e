// Stand-in for the commands of DevExpress.Mvvm (DevExpress.Mvvm library): ICommand over delegates,
// for plain and for Task-returning methods; WPF asks CanExecute again whenever CommandManager
// suggests it.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    /// <summary>Common part of the commands: change notification and parameter conversion.</summary>
    public abstract class CommandBase<T> : ICommand
    {
        private EventHandler canExecuteChanged;

        public event EventHandler CanExecuteChanged
        {
            add
            {
                canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public void RaiseCanExecuteChanged()
        {
            canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public abstract bool CanExecute(T parameter);

        protected abstract void ExecuteCore(T parameter);

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(ConvertParameter(parameter));
        }

        void ICommand.Execute(object parameter)
        {
            ExecuteCore(ConvertParameter(parameter));
        }

        private static T ConvertParameter(object parameter)
        {
            if (parameter == null) return default(T);
            if (parameter is T typed) return typed;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum) return (T)Enum.Parse(target, parameter.ToString());
            return (T)Convert.ChangeType(parameter, target);
        }
    }

    public class DelegateCommand<T> : CommandBase<T>
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            canExecute = canExecuteMethod;
        }

        public override bool CanExecute(T parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
            {
                execute(parameter);
            }
        }

        protected override void ExecuteCore(T parameter)
        {
            Execute(parameter);
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
            : base(p => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : p => canExecuteMethod())
        {
        }
    }

    /// <summary>Command over a Task-returning method; IsExecuting is true until the task ends, and the
    /// command cannot run again meanwhile.</summary>
    public class AsyncCommand<T> : CommandBase<T>
    {
        private readonly Func<T, Task> execute;
        private readonly Func<T, bool> canExecute;

        public AsyncCommand(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            canExecute = canExecuteMethod;
        }

        public bool IsExecuting { get; private set; }

        public override bool CanExecute(T parameter)
        {
            return !IsExecuting && (canExecute == null || canExecute(parameter));
        }

        public async Task ExecuteAsync(T parameter)
        {
            if (!CanExecute(parameter)) return;
            IsExecuting = true;
            RaiseCanExecuteChanged();
            try
            {
                await execute(parameter);
            }
            finally
            {
                IsExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        protected override async void ExecuteCore(T parameter)
        {
            await ExecuteAsync(parameter);
        }
    }

    public class AsyncCommand : AsyncCommand<object>
    {
        public AsyncCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod = null)
            : base(p => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : p => canExecuteMethod())
        {
        }
    }
}
