/*
 * Lazily creates one shared instance that records whether HDMI is connected and forwards mirroring
 * commands, with a port number and an IV string, to the flow session.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Sender;
using System;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public class MirroringManager
    {
        #region singleton

        private static MirroringManager instance;
        public static MirroringManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MirroringManager();
                }
                return instance;
            }
        }

        #endregion

        #region public properties

        public bool IsHdmiConnected { get; set; }

        #endregion

        #region puglic method

        /// <summary>
        /// Wraps the arguments in one control command and awaits its send. Nothing here checks cmd,
        /// the port or the IV.
        /// </summary>
        public async Task SendMirroringCommand(MirroringCommandType cmd, int mainPortNum, string ivString)
        {
            await FlowSessionManager.Instance.SendFlowMessage(new SendMirroringControlCommand(cmd, mainPortNum, ivString));
        }

        #endregion
    }
}
