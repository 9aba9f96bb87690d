using System;

namespace Quavilor.ValnoRia.Exceptions
{
    /// <summary>
    /// Exceptions that cannot be accessed under the Desktop App, only under UWP
    /// </summary>
    public class DesktopAppAccessNotSupportException : Exception
    {
        /// <summary>
        /// Overriding Message means the text set here is always what callers see; only the
        /// parameterless constructor exists, so no other message can be passed in.
        /// </summary>
        public override string Message => message;
        readonly private string message = "It is impossible to access the value or method under Desktop App. It is only available under UWP.";

        public DesktopAppAccessNotSupportException() : base() { }

    }
    /// <summary>
    /// Exceptions that cannot be accessed at UWP Direct
    /// </summary>
    public class UWPDirectAccessNotSupportException : Exception
    {
        public override string Message => message;
        /// <summary>
        /// The fixed text tells callers to go through the Desktop app instead.
        /// </summary>
        readonly private string message = "It is impossible to access the value or method directly under UWP. Please access it through the Desktop app.";

        public UWPDirectAccessNotSupportException() : base() { }
    }
}
