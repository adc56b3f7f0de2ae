/*
 * ICommand implementations that can always execute and simply call a supplied action; the generic
 * form first checks that the parameter can be cast to T.
 */
using System;
using System.Reflection;
using System.Windows.Input;

namespace CaldaNo.Helpers
{
    public sealed class SimpleCommand<T> : SimpleCommand
    {
        public SimpleCommand(Action<T> execute)
            : base(o =>
            {
                if (SimpleCommand<T>.IsValidParameter(o))
                    execute((T)o);
            })
        {
            if (execute == null) throw new ArgumentNullException("execute");
        }

        /// <summary>
        /// Non-null values must be T, and null passes only for reference types and Nullable types.
        /// So SimpleCommand&lt;int&gt; skips both null and "5" without calling the action or
        /// raising an error.
        /// </summary>
        private static bool IsValidParameter(object o)
        {
            if (o != null)
                return o is T;
            var t = typeof(T);
            if (Nullable.GetUnderlyingType(t) != null)
                return true;
            return !t.GetTypeInfo().IsValueType;
        }
    }

    /// <summary>
    /// A command that is always enabled and runs its action with the parameter it is given.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        private readonly Action<object> execute;

        /// <summary>
        /// Never raised, because CanExecute never changes, so added handlers are dropped.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public SimpleCommand(Action<object> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException("execute");
        }

        public SimpleCommand(Action execute)
            : this(o => execute())
        {
            if (execute == null) throw new ArgumentNullException("execute");
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
