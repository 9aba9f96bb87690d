// Stand-in for Windows.Networking.NetworkOperators tethering (mobile hotspot, a device): plain
// stand-in whose hotspot state is kept in memory; it starts off.
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking.Connectivity;

namespace Windows.Networking.NetworkOperators
{
    public enum TetheringOperationalState
    {
        On = 1,
        Off = 2,
        InTransition = 3,
    }

    public enum TetheringOperationStatus
    {
        Success = 0,
    }

    public sealed class NetworkOperatorTetheringOperationResult
    {
        internal NetworkOperatorTetheringOperationResult(TetheringOperationStatus status)
        {
            Status = status;
        }

        public TetheringOperationStatus Status { get; }

        public string AdditionalErrorMessage => string.Empty;
    }

    public sealed class NetworkOperatorTetheringManager
    {
        private static TetheringOperationalState state = TetheringOperationalState.Off;

        private NetworkOperatorTetheringManager()
        {
        }

        /// <summary>
        /// The profile is ignored in this stub: every manager reads and sets one shared static
        /// state.
        /// </summary>
        public static NetworkOperatorTetheringManager CreateFromConnectionProfile(ConnectionProfile profile)
        {
            return new NetworkOperatorTetheringManager();
        }

        public TetheringOperationalState TetheringOperationalState => state;

        public IAsyncOperation<NetworkOperatorTetheringOperationResult> StopTetheringAsync()
        {
            state = TetheringOperationalState.Off;
            // Reports Success whatever happens, unlike Windows, where stopping can fail.
            return AsyncInfo.Run(token => Task.FromResult(new NetworkOperatorTetheringOperationResult(TetheringOperationStatus.Success)));
        }
    }
}
