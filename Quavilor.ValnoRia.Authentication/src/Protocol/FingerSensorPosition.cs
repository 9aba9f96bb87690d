/*
 * Gives fingerprint sensor positions numbered one to three, so zero matches no member.
 */
namespace Quavilor.ValnoRia.Authentication.Protocol
{
    public enum FingerSensorPosition
    {
        SEM_SENSOR_POSITION_HOMEKEY = 1,
        SEM_SENSOR_POSITION_DISPLAY = 2,
        SEM_SENSOR_POSITION_REAR = 3
    }
}
