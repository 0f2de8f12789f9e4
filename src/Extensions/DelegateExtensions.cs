using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Branevan.Extensions
{
    public static class DelegateExtensions
    {
        /// <summary>
        /// Calls every handler with the arguments; an event with no handlers (null) does nothing.
        /// A handler's exception reaches the caller as it was thrown.
        /// </summary>
        public static void RaiseEvent(this Delegate handler, params object[] args)
        {
            if (handler == null)
                return;

            try
            {
                handler.DynamicInvoke(args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
