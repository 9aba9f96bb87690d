/*
 * Non-UI event 7050 that records a notification category: the constructor accepts only Chat (0) or
 * Others (1), throws ArgumentOutOfRangeException for anything else, and stores the accepted code
 * as text, so Others becomes ("Notification Category", "1"). The NonUIEventLog connection builders
 * can still be chained afterwards.
 */
using System;
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class NotificationPostedEventLog : NonUIEventLog
    {
        public const string NotificationCategoryKey = "Notification Category";
        public const int Chat = 0;
        public const int Others = 1;

        private const string NotificationPostedEventId = "7050";
        private const string ExceptionMessage = "The category value must be 0 or 1.";

        public NotificationPostedEventLog(int category) : base(NotificationPostedEventId)
        {
            if (NotificationCategoryOutOfRange(category))
            {
                throw new ArgumentOutOfRangeException(category.ToString(), ExceptionMessage);
            }

            base.SetCustomDimension(new CustomDimension().AddEntry(NotificationCategoryKey, category.ToString()));
        }
        
        private bool NotificationCategoryOutOfRange(int category)
        {
            return (category != Chat && category != Others);
        }
    }
}
