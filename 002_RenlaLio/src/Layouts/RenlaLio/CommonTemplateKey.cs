using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Replaces the $TOKEN$ keys that a derived class builds, with their values, in template text.
    /// </summary>
    public abstract class CommonTemplateKey
    {
        private SPWeb _web;

        protected CommonTemplateKey()
        {
        }

        protected CommonTemplateKey(SPWeb web)
        {
            _web = web;
        }

        public SPWeb Web
        {
            get { return _web; }
        }

        public abstract Dictionary<string, string> BuildKeys();

        /// <summary>
        /// Every key in the text is replaced by its value; a null value removes the key.
        /// </summary>
        public string ReplaceKeys(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return text;
            }
            foreach (KeyValuePair<string, string> key in BuildKeys())
            {
                text = text.Replace(key.Key, key.Value);
            }
            return text;
        }

        /// <summary>
        /// The keys, comma separated, for showing which tokens a template may use.
        /// </summary>
        public string ToDisplayString()
        {
            return String.Join(", ", new List<string>(BuildKeys().Keys).ToArray());
        }
    }
}
