/*
 * Per-device preferences, a clipboard toggle and a render-control size, serialized inside
 * CompanionDeviceInfo; unset values stay false or 0.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Settings.Authentication
{
    [DataContract]
    public sealed class CompanionDeviceSettings
    {
        [DataMember] public bool IsClipboardOn { get; set; }
        [DataMember] public double SmartViewRenderControlWidth { get; set; }
        [DataMember] public double SmartViewRenderControlHeight { get; set; }

    }
}
