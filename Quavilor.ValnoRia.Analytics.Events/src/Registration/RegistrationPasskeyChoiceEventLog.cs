/*
 * Registration event 7001 that records a manufacturer type and a passkey result as two entries in
 * one custom dimension. Only the result is validated, as Cancel (0) or OK (1); the type is stored
 * as given, so type 5 with result 1 yields ("Computer Manufacturer Type", "5") and ("Registration
 * Passkey Result", "1").
 */
using System;
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events.Registration
{
    public class RegistrationPasskeyChoiceEventLog : RegistrationEventLog
    {
        public const string ComputerManufacturerTypeKey = "Computer Manufacturer Type";
        public const string RegistrationPasskeyResultKey = "Registration Passkey Result";
        public const int Cancel = 0;
        public const int OK = 1;

        private const string RegistrationPasskeyChoiceEventId = "7001";
        private const string ExceptionMessage = "The result value must be 0 or 1.";

        public RegistrationPasskeyChoiceEventLog(int type, int result) : base(RegistrationPasskeyChoiceEventId)
        {
            if (OutOfRange(result))
            {
                throw new ArgumentOutOfRangeException(result.ToString(), ExceptionMessage);
            }

            base.SetCustomDimension(
                new CustomDimension()
                .AddEntry(ComputerManufacturerTypeKey, type.ToString())
                .AddEntry(RegistrationPasskeyResultKey, result.ToString()));
        }

        private bool OutOfRange(int status)
        {
            return (status != Cancel && status != OK);
        }
    }
}
