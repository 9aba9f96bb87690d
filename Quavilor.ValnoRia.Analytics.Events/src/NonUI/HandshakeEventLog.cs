/*
 * Parameterless non-UI event with fixed id 7100 and no data of its own.
 */
namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class HandshakeEventLog : NonUIEventLog
    {
        private const string HandshakeEventId = "7100";
        
        public HandshakeEventLog() : base(HandshakeEventId)
        {
        }
    }
}
