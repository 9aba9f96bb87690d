/*
 * Pairs a tag string with an attribute string, stored as given and settable after construction.
 */
namespace Quavilor.Network
{
    public class HtmlElement
    {
        public HtmlElement(string tag, string attribute)
        {
            Tag = tag;
            Attribute = attribute;
        }

        public string Tag { get; set; }
        public string Attribute { get; set; }
    }
}
