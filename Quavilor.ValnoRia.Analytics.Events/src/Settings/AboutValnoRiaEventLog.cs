/*
 * Settings event 9037 that records which About menu entry was chosen, stored unchanged under
 * "About Menu". The constructor accepts only the four listed labels, compared by exact,
 * case-sensitive string equality through List.Contains, so "FAQ" passes while "faq" or null throws
 * ArgumentOutOfRangeException. Each instance builds its own copy of the allowed list.
 */
using System;
using System.Collections.Generic;
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class AboutValnoRiaEventLog : SettingsEventLog
    {
        public const string AboutValnoRiaMenuKey = "About Menu";
        public const string TermsOfService = "Terms of service";
        public const string OpenSourceLicense = "Open source license";
        public const string MoreInformation = "More Information";
        public const string FAQ = "FAQ";

        private const string AboutValnoRiaEventId = "9037";
        private const string ExceptionMessage = "There is no menu in About.";

        private readonly List<string> AboutMenuList = new List<string>() { TermsOfService, OpenSourceLicense, MoreInformation, FAQ };

        public AboutValnoRiaEventLog(string aboutMenu) : base(AboutValnoRiaEventId)
        {
            if (OutOfRange(aboutMenu))
            {
                throw new ArgumentOutOfRangeException(aboutMenu, ExceptionMessage);
            }

            base.SetCustomDimension(new CustomDimension().AddEntry(AboutValnoRiaMenuKey, aboutMenu));
        }

        private bool OutOfRange(string aboutMenu)
        {
            return !AboutMenuList.Contains(aboutMenu);
        }
    }
}
