// Stand-in for Windows.ApplicationModel.Resources.ResourceLoader: the strings are those of the
// resource file Resources.resw beside the program (the <data name="..."><value>...</value></data>
// entries); a key it lacks reads as an empty string.
using System;
using System.IO;
using System.Xml.Linq;

namespace Windows.ApplicationModel.Resources
{
    public sealed class ResourceLoader
    {
        private const string FileName = "Resources.resw";
        private readonly XDocument resources;

        private ResourceLoader(XDocument resources)
        {
            this.resources = resources;
        }

        public static ResourceLoader GetForViewIndependentUse()
        {
            return new ResourceLoader(XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName)));
        }

        public string GetString(string resource)
        {
            foreach (var data in resources.Root.Elements("data"))
            {
                if ((string)data.Attribute("name") == resource)
                {
                    return (string)data.Element("value");
                }
            }

            return string.Empty;
        }
    }
}
