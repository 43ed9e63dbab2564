/*
 * Extends RelayCommand with a CommandExecuted event that is raised after each Execute, so
 * listeners can react once the command's action has run. Adding or removing a handler replaces the
 * shared delegate field with a compare-and-swap loop, so concurrent subscriptions do not overwrite
 * one another.
 */
using System;

namespace Microscopic_Traffic_Simulator
{
    class ObservableRelayCommand : RelayCommand
    {
        public ObservableRelayCommand(Action<object> execute)
            : base(execute)
        {
        }

        public ObservableRelayCommand(Action<object> execute, Predicate<object> canExecute)
            : base(execute, canExecute)
        {
        }

        /// <summary>
        /// Starts as an empty delegate, so the field already holds a handler before anyone
        /// subscribes.
        /// </summary>
        private EventHandler commandExecuted = delegate { };

        public event EventHandler CommandExecuted
        {
            add
            {
                EventHandler executedEventHandler;
                EventHandler originalValue;
                // CompareExchange stores the new delegate only if the field still equals
                // originalValue, and it returns the value it found. A mismatch means another
                // thread changed the field in between, so the combine is rebuilt from the fresh
                // value and retried.
                do
                {
                    originalValue = commandExecuted;
                    executedEventHandler = (EventHandler)
                        Delegate.Combine(originalValue, value);
                }
                while (originalValue != System.Threading.Interlocked
                    .CompareExchange(ref commandExecuted, executedEventHandler, originalValue));
            }
            remove
            {
                EventHandler executedEventHandler;
                EventHandler originalValue;
                // Same retry loop as add, removing the handler instead of combining it.
                do
                {
                    originalValue = commandExecuted;
                    executedEventHandler = (EventHandler)
                        Delegate.Remove(originalValue, value);
                }
                while (originalValue != System.Threading.Interlocked
                    .CompareExchange(ref commandExecuted
                                        , executedEventHandler
                                        , originalValue));
            }
        }

        public override void Execute(object parameter)
        {
            // Listeners are notified only after the base action returns. If that action throws,
            // the event is not raised.
            base.Execute(parameter);
            if (commandExecuted != null)
                commandExecuted(this, EventArgs.Empty);
        }

    }
}
