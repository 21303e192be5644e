/*
 * Pairs a value with a callback for a deleted entity to run later; Execute passes the stored input
 * to the action, and the object-typed Input serves logging.
 */
using System;

namespace sytevel.Common.Core.Xpo
{
    public class OnDeletedAction<T> : IOnDeletedAction where T : class
    {
        public OnDeletedAction(T input, Action<T> action)
        {
            Input = input;
            Action = action;
        }

        public T Input { get; }

        public Action<T> Action { get; }

        object IOnDeletedAction.Input => Input;
        public void Execute()
        {
            Action.Invoke(Input);
        }
    }
}
