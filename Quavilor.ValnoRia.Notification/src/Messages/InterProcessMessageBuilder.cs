/*
 * Base for builders that fill their fields from a ValueSet and then produce a message of type T
 * through Build.
 */
using Quavilor.Foundation.Diagnostics;

using Windows.Foundation.Collections;

namespace Quavilor.ValnoRia.Notification.Messages
{
    public abstract class InterProcessMessageBuilder<T>
    {
        public abstract T Build();

        protected abstract void SetValues(ValueSet valueSet);

        public InterProcessMessageBuilder()
        {
        }

        public InterProcessMessageBuilder(ValueSet valueSet)
        {
            try
            {
                // SetValues runs inside this base constructor, before any derived constructor
                // body, and an exception from it is only logged, so the builder may stay partly
                // filled.
                SetValues(valueSet);
            }
            catch (System.Exception ex)
            {
                LogManager.Instance.Write($"(ValueSet inputs): {ex.ToString()}");
            }
        }
    }
}
