/*
 * Wraps an async delegate as an ICommand that is enabled only while every validity reports IsValid
 * and no run is in progress. The constructor subscribes to each validity's PropertyChanged, and
 * each IsValid change or IsExecuting toggle recomputes CanExecute, which raises CanExecuteChanged
 * only when the value flips.
 */
using WeldaFen;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TeldeNix
{
    public class Command : Observable, ICommand
    {
        private readonly Func<object, Task> execute;
        private readonly IValidity[] validations;
        /// <summary>
        /// Starts false and changes only through ReloadCanExecute, so it stays false until a
        /// validity raises an IsValid change or IsExecuting is set.
        /// </summary>
        private bool canExecute;
        private bool isExecuting;

        internal Command(Func<object, Task> execute, params IValidity[] validities)
        {
            this.validations = validities;
            foreach(var h in validations)
                h.PropertyChanged += Field_PropertyChanged;
            this.execute = execute;
        }

        private void Field_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IValidity.IsValid))
                ReloadCanExecute();
        }

        private void ReloadCanExecute()
        {
            // Example: with two validities, one invalid, this gives false; once both are valid and
            // nothing is running, it gives true.
            CanExecute = !isExecuting && validations.All(v => v.IsValid);
        }

        public bool CanExecute
        {
            get { return canExecute; }
            set
            {
                // Returning early keeps listeners from being notified when the recomputed value
                // has not changed.
                if (canExecute == value)
                    return;

                SetProperty(ref canExecute, value);
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsExecuting { get  => isExecuting;
            set
            {
                isExecuting = value;
                ReloadCanExecute();
            }
        }

        public event EventHandler CanExecuteChanged;

        bool ICommand.CanExecute(object arg) => CanExecute;

        public async Task ExecuteAsync(object arg)
        {
            // Guards against re-entry for direct callers, since ICommand.Execute does not check
            // CanExecute first.
            if (IsExecuting)
                throw new InvalidOperationException("Already executing");
            IsExecuting = true;
            try
            {
                await execute(arg);
            }
            finally
            {
                // Runs even if the delegate throws, so the command becomes available again.
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Callers of async void cannot await it, so exceptions surface on the synchronization
        /// context instead of in a Task.
        /// </summary>
        async void ICommand.Execute(object arg)
        {
            await ExecuteAsync(arg);
        }
    }
}
