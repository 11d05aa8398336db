// Stand-in for SharePoint's server object model: features. A feature definition is installed into
// the in-memory farm from its feature manifest (Feature.xml), as SharePoint does when a solution is
// deployed; the host calls the receiver itself when it activates the feature.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.SharePoint
{
    public abstract partial class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }
    }

    public partial class SPFeatureReceiverProperties
    {
    }

    public partial class SPFeatureDefinition
    {
        private readonly Guid _id;
        private readonly SPFeaturePropertyCollection _properties = new SPFeaturePropertyCollection();

        /// <summary>Reads the manifest's Feature element: its Id and its Properties/Property Key and Value.</summary>
        internal SPFeatureDefinition(XmlDocument manifest)
        {
            XmlElement feature = manifest.DocumentElement;
            _id = new Guid(feature.GetAttribute("Id"));
            foreach (XmlNode node in feature.GetElementsByTagName("Property", feature.NamespaceURI))
            {
                XmlElement property = (XmlElement)node;
                _properties.Add(new SPFeatureProperty(property.GetAttribute("Key"), property.GetAttribute("Value")));
            }
        }

        public Guid Id
        {
            get { return _id; }
        }

        public SPFeaturePropertyCollection Properties
        {
            get { return _properties; }
        }
    }

    public partial class SPFeatureProperty
    {
        public SPFeatureProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    public partial class SPFeaturePropertyCollection : IEnumerable
    {
        private readonly List<SPFeatureProperty> _properties = new List<SPFeatureProperty>();

        public void Add(SPFeatureProperty property)
        {
            _properties.Add(property);
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }
}
