using System;
using System.Reflection;

namespace CaldaNo.Helpers
{
    /// <summary>
    /// Wraps a typed action; a parameter of the wrong type makes the command do nothing instead of
    /// throwing a cast error.
    /// </summary>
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
        /// null passes only when T can hold it: a reference type or a Nullable&lt;&gt;. For
        /// example, null is rejected for int and accepted for int?.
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
}
