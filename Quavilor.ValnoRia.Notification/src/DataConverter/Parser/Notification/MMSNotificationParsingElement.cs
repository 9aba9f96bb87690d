/*
 * Runs as the MMS stage of the pipeline. It turns each MMS content part into MMSData through a
 * parser chosen by MMSParserFactory, then stores the whole list as one JSON string on the record.
 */
using Quavilor.Data.Json;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification.MMS;
using System.Collections.Generic;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification
{
    public class MMSNotificationParsingElement : NotificationParsingElement
    {
        public MMSNotificationParsingElement(NotificationDataContract source) :
            base(source)
        { }

        public override NotificationData Parse()
        {
            if (data == null)
            {
                return null;
            }

            var mmsContents = source.MMSContents;

            // With no MMS parts, the record passes on with SerializedMMSDataList left null.
            if(mmsContents == null)
            {
                return data;
            }

            var mmsDataList = new List<MMSData>();
            mmsContents.ForEach((content) =>
            {
                // Each part is parsed with data.Ticks, which the common stage set earlier, so
                // every part of one notification shares the same tick value.
                mmsDataList.Add(MMSParserFactory.Create(content, data.Ticks).Parse());
            });

            // The list is stored as a JSON string so it fits in a single column of the record.
            data.SerializedMMSDataList = JsonDataSerializer.Serialize(mmsDataList);

            return data;
        }
    }
}
