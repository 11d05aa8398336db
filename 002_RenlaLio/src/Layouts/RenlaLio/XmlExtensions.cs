/*
 * Extension helpers that write and read text-only child elements: one appends a named child
 * holding given text and returns it, the other reads a child's text.
 */
using System.Xml;

namespace RenlaLio.Layouts.RenlaLio
{
    public static class XmlExtensions
    {
        public static XmlNode AppendChild(this XmlNode node, string childName, string value)
        {
            var newChild = node.OwnerDocument.CreateElement(childName);
            newChild.InnerText = value;
            node.AppendChild(newChild);
            return newChild;
        }

        public static string GetChildValue(this XmlNode node, string childName)
        {
            var childNode = node[childName];
            if (childNode != null)
            {
                return childNode.InnerText;
            }
            else
            {
                // A missing child gives an empty string rather than null.
                return "";
            }
        }
    }
}
