/*
 * Base for authentication event logs: each subclass supplies its own event id, and all of them
 * share one fixed second argument to ValnoRiaEventLog.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Authentication
{
  public abstract class AuthenticationEventLog : ValnoRiaEventLog
  {
    public const string AuthenticationResultKey = "Authentication Result";

    public const int Success = 0;

    public const int Fail = 1;

    protected const string ExceptionMessage = "The result value must be 0 or 1.";

    private const string AuthenticationEventId = "SF_PC_112";

    protected AuthenticationEventLog(string eventId) : base(eventId, "SF_PC_112")
    {
    }

    /// <summary>
    /// Returns true for any value other than 0 or 1; for example, 2 or -1 gives true and 0 gives
    /// false.
    /// </summary>
    protected bool OutOfRange(int status)
    {
      return status != 0 && !(status == 1);
    }
  }
}
