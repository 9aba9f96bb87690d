/*
 * Chooses the MMS parser subclass for a content part from its lower-cased MIME type. Image, video
 * and audio match by prefix first, and the listed text types then match exactly; anything else
 * gets the generic parser.
 */
using System;

using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification.MMS
{
    public class MMSParserFactory
    {
        private const string TYPE_IMAGE = "image/";
        private const string TYPE_VIDEO = "video/";
        private const string TYPE_AUDIO = "audio/";

        private const string TYPE_TEXT_X_VCARD = "text/x-vcard";
        private const string TYPE_TEXT_X_VCALENAR = "text/x-vcalendar";
        private const string TYPE_TEXT_X_VTODO = "text/x-vtodo";
        private const string TYPE_TEXT_PLAIN = "text/plain";


        public static MMSParser Create(MMSContentsDataContract source, long ticks)
        {
            // Lower-casing makes the matching case-insensitive; a null Type throws here.
            string sourceType = source.Type.ToLowerInvariant();
            LogManager.Instance.Write($"MMS Type : {sourceType}");
            
            // Example: "Image/PNG" becomes "image/png" and goes to ImageMMSParser.
            if (sourceType.StartsWith(TYPE_IMAGE))
            {
                return new ImageMMSParser(source, ticks);
            }
            else if (sourceType.StartsWith(TYPE_VIDEO))
            {
                return new VideoMMSParser(source, ticks);
            }
            else if (sourceType.StartsWith(TYPE_AUDIO))
            {
                return new AudioMMSParser(source, ticks);
            }

            // Text types must match exactly, so "text/plain; charset=utf-8" does not reach
            // TextMMSParser and falls through to OtherMMSParser.
            switch (sourceType)
            {
                case TYPE_TEXT_X_VCARD:
                    return new ContactMMSParser(source, ticks);
                // vCalendar and vTodo parts share one parser.
                case TYPE_TEXT_X_VCALENAR:
                case TYPE_TEXT_X_VTODO:
                    return new CalendarMMSParser(source, ticks);
                case TYPE_TEXT_PLAIN:
                    return new TextMMSParser(source, ticks);
            }

            return new OtherMMSParser(source, ticks);
        }
    }
}
