/*
 * Authentication event log with fixed event id "9057"; its constructor takes no arguments and sets
 * no custom dimension of its own.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Authentication
{
  public class AuthenticationVerificationFailedEventLog : AuthenticationEventLog
  {
    private const string AuthenticationVerificationFailedEventId = "9057";

    public AuthenticationVerificationFailedEventLog() : base("9057")
    {
    }
  }
}
