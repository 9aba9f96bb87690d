/*
 * An MMS parser for audio parts that takes the new file extension from the last '/'-separated
 * segment of the source type, so "audio/amr" yields "amr" and a type with no '/' is used whole.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using System.Linq;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification.MMS
{
    public sealed class AudioMMSParser : MMSParser
    {
        public AudioMMSParser(MMSContentsDataContract source, long ticks) :
            base(source, ticks)
        {
        }

        protected override int GetMMSType() => (int)MMSContentsType.Audio;

        protected override string GetNewExtension() =>
            GetSourceLowerType().Split('/').Last();
    }
}
