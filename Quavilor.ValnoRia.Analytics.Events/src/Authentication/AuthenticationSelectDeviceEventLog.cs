/*
 * Logs a device-selection authentication event whose constructor accepts only Success or Fail and
 * records that result as a custom dimension.
 */
using QuavilorAnalyticsCommon.Domain.Entities;
using System;

namespace Quavilor.ValnoRia.Analytics.Events.Authentication
{
  public class AuthenticationSelectDeviceEventLog : AuthenticationEventLog
  {
    private const string AuthenticationSelectDeviceEventId = "9056";

    public AuthenticationSelectDeviceEventLog(int result) : base("9056")
    {
      // An invalid result such as 2 throws here, before any dimension is set.
      if (OutOfRange(result))
      {
        throw new ArgumentOutOfRangeException(result.ToString(), ExceptionMessage);
      }
      SetCustomDimension(new CustomDimension().AddEntry(AuthenticationResultKey, result.ToString()));
    }
  }
}
