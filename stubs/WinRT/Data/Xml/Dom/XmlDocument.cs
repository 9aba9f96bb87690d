// Stand-in for Windows.Data.Xml.Dom on the framework's XML document.
using DomDocument = System.Xml.XmlDocument;
using DomElement = System.Xml.XmlElement;

namespace Windows.Data.Xml.Dom
{
    /// <summary>
    /// Offers only loading and root attributes, unlike the full Windows XML DOM.
    /// </summary>
    public sealed class XmlDocument
    {
        internal DomDocument Document { get; } = new DomDocument();

        public XmlElement DocumentElement => new XmlElement(Document.DocumentElement);

        public void LoadXml(string xml)
        {
            Document.LoadXml(xml);
        }
    }

    public sealed class XmlElement
    {
        private readonly DomElement element;

        internal XmlElement(DomElement element)
        {
            this.element = element;
        }

        public string GetAttribute(string attributeName)
        {
            return element.GetAttribute(attributeName);
        }
    }
}
