// Stand-in for Windows.Security.Authentication.Web: the parts only import the namespace, which this
// declares.
namespace Windows.Security.Authentication.Web
{
    public enum WebAuthenticationStatus
    {
        Success = 0,
    }
}
