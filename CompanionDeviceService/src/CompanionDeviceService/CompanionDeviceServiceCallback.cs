/*
 * Forwards session-lock notifications to the app: CreateCallback returns a new instance on each
 * call, and OnSessionLocked invokes a method of that name over the current app service channel,
 * doing nothing when no channel exists.
 */
using Quavilor.ApplicationModel.AppService;

namespace CompanionDeviceService
{
    public interface ICompanionDeviceServiceCallback
    {
        void OnSessionLocked();
    }

    public class CompanionDeviceServiceCallback : ICompanionDeviceServiceCallback
    {
        public static CompanionDeviceServiceCallback CreateCallback()
        {
            return new CompanionDeviceServiceCallback();
        }

        public void OnSessionLocked()
        {
            AppCommunication.CurrentChannel?.RunMethod<object>(null, nameof(OnSessionLocked));
        }
    }
}
