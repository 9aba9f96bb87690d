/*
 * Lists the kinds of information that can be requested about a URL.
 */
namespace Quavilor.Network
{
    public enum UrlInformationType
    {
        Image = 0,
        Title = 1,
        Description = 2,
    }
}
