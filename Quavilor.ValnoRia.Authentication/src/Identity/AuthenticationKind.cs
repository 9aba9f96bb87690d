/*
 * Names three authentication kinds, implicitly numbered 0, 1 and 2 in declared order.
 */
namespace Quavilor.ValnoRia.Authentication.Identity
{
    /// <summary>
    /// Authentication kind
    /// </summary>
    public enum AuthenticationKind
    {
        InApp,
        Register,
        InAppForChangingConnectionMethod
    }
}
