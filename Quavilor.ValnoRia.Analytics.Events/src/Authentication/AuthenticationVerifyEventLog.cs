/*
 * Logs a verify authentication event with id "9055", checking the result the same way as the
 * device-selection event before recording it.
 */
using QuavilorAnalyticsCommon.Domain.Entities;
using System;

namespace Quavilor.ValnoRia.Analytics.Events.Authentication
{
    public class AuthenticationVerifyEventLog : AuthenticationEventLog
    {
        private const string AuthenticationVerifyEventId = "9055";

        public AuthenticationVerifyEventLog(int result) : base("9055")
        {
            if (OutOfRange(result))
            {
                throw new ArgumentOutOfRangeException(result.ToString(), ExceptionMessage);
            }
            // The result is stored as its decimal string under "Authentication Result", so Fail
            // becomes "1" and Success becomes "0".
            SetCustomDimension(new CustomDimension().AddEntry(AuthenticationResultKey, result.ToString()));
        }
    }
}
