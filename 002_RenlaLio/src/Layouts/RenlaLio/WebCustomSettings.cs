using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Settings kept as text in a web's property bag, each under KEY + name. A name that was never
    /// saved reads its DefaultValues entry. Values are read once, when the settings are loaded, so
    /// the object stays usable after the web and site it came from are disposed.
    /// </summary>
    public abstract class WebCustomSettings<T> where T : WebCustomSettings<T>, new()
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private bool _isDefault = true;

        protected WebCustomSettings()
        {
            IsValid = true;
            ErrorMessage = "";
        }

        protected abstract Dictionary<string, string> DefaultValues { get; }

        /// <summary>
        /// Prefix of every property bag key of these settings.
        /// </summary>
        protected abstract string KEY { get; }

        /// <summary>
        /// True until these settings were saved to the web: nothing under KEY was found when they
        /// were loaded, and Save has not run.
        /// </summary>
        public bool IsDefault
        {
            get { return _isDefault; }
        }

        public bool IsValid { get; protected set; }

        public string ErrorMessage { get; protected set; }

        /// <summary>
        /// Loads the settings saved in the web. With loadWithPrivileges the web is reopened
        /// elevated, unless isElevated says the caller already runs elevated.
        /// </summary>
        public static T EnsureSettings(SPWeb web, bool loadWithPrivileges, bool isElevated)
        {
            T settings = new T();
            if (loadWithPrivileges && !isElevated)
            {
                SecurityUtility.RunWithElevatedPrivileges(web, delegate(SPWeb elevatedWeb)
                {
                    settings.Load(elevatedWeb);
                });
            }
            else
            {
                settings.Load(web);
            }
            return settings;
        }

        private void Load(SPWeb web)
        {
            Hashtable properties = web.AllProperties;
            foreach (string name in DefaultValues.Keys)
            {
                object value = properties[KEY + name];
                if (value != null)
                {
                    _values[name] = value.ToString();
                    _isDefault = false;
                }
            }
        }

        /// <summary>
        /// Writes every value, defaults included, so a later save of a setting that was left at
        /// its default replaces the value saved before.
        /// </summary>
        public void Save(SPWeb web)
        {
            Hashtable properties = web.AllProperties;
            foreach (string name in DefaultValues.Keys)
            {
                properties[KEY + name] = GetPropertyValue(name);
            }
            web.Update();
            _isDefault = false;
        }

        /// <summary>
        /// The base check has nothing to test: it resets IsValid and ErrorMessage for the checks of
        /// the derived class.
        /// </summary>
        public virtual void Validate()
        {
            IsValid = true;
            ErrorMessage = "";
        }

        protected string GetPropertyValue(string name)
        {
            string value;
            if (_values.TryGetValue(name, out value) || DefaultValues.TryGetValue(name, out value))
            {
                return value;
            }
            return null;
        }

        protected void SetPropertyValue(string name, string value)
        {
            _values[name] = value;
        }

        protected int GetIntPropertyValue(string name)
        {
            return ConvertUtility.ConvertStringToInteger(GetPropertyValue(name), 0);
        }

        protected void SetIntPropertyValue(string name, int value)
        {
            SetPropertyValue(name, ConvertUtility.ConvertIntegerToString(value));
        }

        protected bool GetBoolPropertyValue(string name)
        {
            bool result;
            return Boolean.TryParse(GetPropertyValue(name), out result) && result;
        }

        protected void SetBoolPropertyValue(string name, bool value)
        {
            SetPropertyValue(name, GetValueStringRepresentative(value));
        }

        /// <summary>
        /// The text a value is stored as: enums as their integer, so the int getters read them
        /// back, and everything else in the invariant culture.
        /// </summary>
        protected static string GetValueStringRepresentative(object value)
        {
            if (value is Enum)
            {
                value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
