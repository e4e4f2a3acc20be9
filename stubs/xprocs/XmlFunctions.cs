// Stands in for the maker's helper library xprocs (not available here): XML building.
using System.Xml;

namespace xprocs
{
    public static class XmlFunctions
    {
        /// <summary>
        /// Appends a new element with the given name to parent and returns it.
        /// </summary>
        public static XmlElement AddChildElement(XmlElement parent, string name)
        {
            var child = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(child);
            return child;
        }
    }
}
