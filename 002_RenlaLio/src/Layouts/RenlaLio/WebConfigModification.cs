/*
 * Wraps one SPWebConfigModification; each property reads and writes the matching property of the
 * wrapped instance.
 */
using Microsoft.SharePoint.Administration;

namespace RenlaLio.Layouts.RenlaLio
{
    public class WebConfigModification
    {
        /// <summary>
        /// Created with the wrapper and never replaced, so InnerModification always returns the
        /// same instance, carrying every value set through this wrapper.
        /// </summary>
        private SPWebConfigModification _innerModification = new SPWebConfigModification();

        public SPWebConfigModification InnerModification
        {
            get { return this._innerModification; }
        }

        public string Name
        {
            get { return InnerModification.Name; }
            set { InnerModification.Name = value; }
        }

        public string Owner
        {
            get { return InnerModification.Owner; }
            set { InnerModification.Owner = value; }
        }

        public string Path
        {
            get { return InnerModification.Path; }
            set { InnerModification.Path = value; }
        }

        public uint Sequence
        {
            get { return InnerModification.Sequence; }
            set { InnerModification.Sequence = value; }
        }

        public SPWebConfigModification.SPWebConfigModificationType Type
        {
            get { return InnerModification.Type; }
            set { InnerModification.Type = value; }
        }

        public string Value
        {
            get { return InnerModification.Value; }
            set { InnerModification.Value = value; }
        }
    }
}
