/*
 * An MMS parser for calendar parts that always uses the "ics" extension, whatever type the source
 * reports.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification.MMS
{
    public sealed class CalendarMMSParser : MMSParser
    {
        private const string CalendarFileExtension = "ics";

        public CalendarMMSParser(MMSContentsDataContract source, long ticks) :
            base(source, ticks)
        {
        }

        protected override int GetMMSType() => (int)MMSContentsType.Calendar;

        protected override string GetNewExtension() => CalendarFileExtension;
    }
}
