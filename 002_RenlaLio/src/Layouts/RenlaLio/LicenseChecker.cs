/*
 * Exposes license state through read-only properties over private fields, and derives trial status
 * from the expiration date rather than storing it.
 */
using System;
using System.Xml;

namespace RenlaLio.Layouts.RenlaLio
{
    public class LicenseChecker
    {
        /// <summary>
        /// Maps each byte to one char by keeping only its low seven bits, so 0xC1 becomes 0x41.
        /// </summary>
        private string GetStringFromBites(byte[] buff)
        {
            char[] c = new char[buff.Length];
            for(int i=0; i<buff.Length; i++)
            {
                int b = buff[i];
                c[i] = (char)(b & 0x7F);
            }
            return new string(c);
        }

        private static DateTime DEF_MAXDATE = DateTime.MaxValue;
        private DateTime m_expDate = DateTime.MinValue;

        public DateTime ExpirationDate {
            get { return m_expDate; }
        }

        public bool HasLicense {
           get{return m_licensed;}
        }

        public bool IsTrial {
           // With the default MinValue expiration this is true; only exactly DateTime.MaxValue
           // counts as non-trial.
           get{return ExpirationDate != DEF_MAXDATE;}
        }

        public string LicenseKey {
           get{return m_licenseKey;}
        }

        public string RealId {
           get {return m_realId;}
        }

        public string UniqueId {
           get {return m_unid;}
        }

        private bool m_licensed;
        private string m_licenseKey;
        private string m_realId;
        private string m_unid;
    }
}
