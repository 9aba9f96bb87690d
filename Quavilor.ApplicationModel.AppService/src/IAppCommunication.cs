/*
 * Declares the stop and connection-check members a channel exposes.
 */
namespace Quavilor.ApplicationModel.AppService
{
    public interface IAppCommunication
    {
        void StopAppService();

        bool IsAppServiceConnected();
    }
}
