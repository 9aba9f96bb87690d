/*
 * Lists device maker categories, implicitly numbered zero to two in declared order.
 */
namespace Quavilor.ValnoRia.Authentication.Protocol
{
    public enum ManufacturerType
    {
        Galaxy,
        Quavilor,
        Others
    }
}
