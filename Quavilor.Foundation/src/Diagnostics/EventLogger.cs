/*
 * Wraps a Windows LoggingChannel: Start opens a channel under the given name, Write logs one
 * message to it, and Stop disposes it.
 */
using Windows.Foundation.Diagnostics;

namespace Quavilor.Foundation.Diagnostics
{
    public class EventLogger
    {
        LoggingChannel channel;

        public void Start(string channelName)
        {
            channel = new LoggingChannel(channelName, null);
        }

        public void Write(string log)
        {
            // With no channel open, before Start or after Stop, the message is dropped.
            channel?.LogMessage(log);          
        }

        public void Stop()
        {
            if (channel != null)
            {
                channel.Dispose();
                channel = null;
            }
        }
    }
}
