/*
 * Describes an installable product and moves it to and from XML. Deserialize reads named child
 * elements of a node. Serialize writes the same names as children of a new Product element, which
 * it appends to a root node, so one method's output can be read back by the other. Solution
 * resolves the farm solution whose ID matches SolutionId.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Web;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace RenlaLio.Layouts.RenlaLio
{
    public class Product
    {
        public static Product Deserialize(XmlNode node)
        {
            var result = new Product();

            try
            {
                result.ProductCode = node.GetChildValue("Code");
                result.ProductName = node.GetChildValue("Name");
                result.ProductDescription = node.GetChildValue("Description");
                result.ProductVersion = node.GetChildValue("Version");
                result.SolutionName = node.GetChildValue("Solution");
                // new Guid throws on malformed text, and the catch below turns that into
                // ProductLicenceException.
                result.SolutionId = new Guid(node.GetChildValue("SolutionId"));
                result.Assembly = node.GetChildValue("Assembly");
                result.IconPath = node.GetChildValue("IconPath");

                // optional attributes
                bool comm;
                bool license;
                // TryParse leaves false when the text is null or not a boolean, so these two
                // elements are optional.
                bool.TryParse(node.GetChildValue("Commercial"), out comm);
                bool.TryParse(node.GetChildValue("LicenseManager"), out license);

                result.Commercial = comm;
                result.LicenseManager = license;
            }
            catch
            {
                // Every exception from the reads is replaced by this one without the original
                // cause, and the partly filled object is discarded.
                throw new ProductLicenceException();
            }

            return result;
        }

        public void Serialize(XmlNode rootNode)
        {
            XmlNode productNode = rootNode.OwnerDocument.CreateElement("Product");
            productNode.AppendChild("Code", this.ProductCode);
            productNode.AppendChild("Name", this.ProductName);
            productNode.AppendChild("Description", this.ProductDescription);
            productNode.AppendChild("Version", this.ProductVersion);
            productNode.AppendChild("Solution", this.SolutionName);
            productNode.AppendChild("SolutionId", this.SolutionId.ToString());
            productNode.AppendChild("Assembly", this.Assembly);
            // bool.ToString writes 'True' or 'False', which bool.TryParse reads back
            // case-insensitively.
            productNode.AppendChild("Commercial", this.Commercial.ToString());
            productNode.AppendChild("LicenseManager", this.LicenseManager.ToString());
            productNode.AppendChild("IconPath", this.IconPath);

            rootNode.AppendChild(productNode);
        }

        public string Assembly { get; set; }

        public bool Commercial { get; set; }

        public string FullName
        {
            // The name followed by ' v' and the version string.
            get { return this.ProductName + " v" + this.ProductVersion; }
        }

        public string IconPath { get; set; }

        public bool LicenseManager { get; set; }

        public string ProductCode { get; set; }

        public string ProductDescription { get; set; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public SPSolution Solution
        {
            // Looked up in the local farm on each access; the result is not cached.
            get { return SPFarm.Local.Solutions[this.SolutionId]; }
        }

        public Guid SolutionId { get; set; }

        public string SolutionName { get; set; }
    }
}
