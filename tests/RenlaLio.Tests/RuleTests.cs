/*
 * Checks product classes that need no running site: licence-key decryption, settings kept in a
 * web's property bag, confirmation-token freshness, login-name parsing and directory error
 * messages. SetRequest installs an HttpContext for a given URL and query string; LookupTests also
 * uses it before touching SPContext. EncryptWithPrivateKey builds a licence key from a key pair
 * the test makes, using FromBigEndian and raw modular exponentiation. Decrypt passes that key back
 * through the product's RSAEncryption and turns any failure into null.
 */
using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Jaldevex.PasswordResetPL;
using Microsoft.SharePoint;
using RenlaLio.Layouts.RenlaLio;
using RenlaLio.RenlaLio;
using Xunit;

namespace RenlaLio.Tests
{
    /// <summary>
    /// Rules of the product's own classes that need no running site.
    /// </summary>
    public class RuleTests
    {
        // The product's public licence key, as the licence page and the web part load it.
        const string ProductPublicKey = "<RSAKeyValue><Modulus>l2/yQULwQw4lxDy0DmRP4ZkXawHncwoT1J7KQ2GSPpz5mipYr8B6qF69J/RHIQAEnfVjmPV8LCMhdRWSTFikpISNlnj/Ua/rsSIvpMpe0qRq3UY9J/A/jcQvrd8599dIBBAYRS+MdOJBt4A5BkI1QcImuwwc9guQiXq7zMBun18=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Internal so that LookupTests can use it too. The response writes to a StringWriter that
        /// nothing reads.
        /// </summary>
        internal static void SetRequest(string url, string query)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", url, query), new HttpResponse(new StringWriter()));
        }

        /// <summary>Encrypts with the private exponent of a key pair the test makes (PKCS#1 type 1 padding).</summary>
        internal static string EncryptWithPrivateKey(RSAParameters key, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            // The block is as long as the modulus, 128 bytes for a 1024-bit key. Byte 0 is zero
            // and byte 1 is 1, the padding bytes are 0xFF, one zero byte follows, and the data
            // sits at the end. With 50 bytes of data, bytes 2 to 76 are 0xFF, byte 77 is zero and
            // the data fills bytes 78 to 127.
            int size = key.Modulus.Length;
            byte[] block = new byte[size];
            block[1] = 1;
            for (int i = 2; i < size - data.Length - 1; i++)
            {
                block[i] = 0xFF;
            }
            Array.Copy(data, 0, block, size - data.Length, data.Length);
            // Computes block^D mod Modulus, with every byte array read as an unsigned big-endian
            // number.
            BigInteger c = BigInteger.ModPow(FromBigEndian(block), FromBigEndian(key.D), FromBigEndian(key.Modulus));
            // ToByteArray is little-endian and may add a sign byte at the top. Copying in reverse
            // into a fixed-size array gives a big-endian result padded with leading zeros, and the
            // loop bound drops any extra byte.
            byte[] le = c.ToByteArray();
            byte[] be = new byte[size];
            for (int i = 0; i < size && i < le.Length; i++)
            {
                be[size - 1 - i] = le[i];
            }
            return Convert.ToBase64String(be);
        }

        static BigInteger FromBigEndian(byte[] be)
        {
            // The extra top byte stays zero, so BigInteger never reads a set high bit as a
            // negative sign.
            byte[] le = new byte[be.Length + 1];
            for (int i = 0; i < be.Length; i++)
            {
                le[i] = be[be.Length - 1 - i];
            }
            return new BigInteger(le);
        }

        /// <summary>
        /// Any failure in loading, decoding or decrypting comes back as null, so a wrong key shows
        /// up as a mismatch.
        /// </summary>
        static string Decrypt(string publicKeyXml, string key)
        {
            var rsa = new RSAEncryption();
            rsa.LoadPublicFromXml(publicKeyXml);
            try
            {
                return Encoding.UTF8.GetString(rsa.PublicDecryption(Convert.FromBase64String(key)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        [Fact]
        public void LicenceKeyDecryptsOnlyWithTheMatchingPublicKey()
        {
            // Only a semicolon-separated text is needed here; the fresh GUID makes each payload
            // different, and the text is compared as a whole.
            string payload = "Farm;" + Guid.NewGuid().ToString("N") + ";10;x;01/01/2026;01/01/2027";
            // A 1024-bit pair, so the padded block is 128 bytes.
            using (var pair = new RSACryptoServiceProvider(1024))
            {
                string key = EncryptWithPrivateKey(pair.ExportParameters(true), payload);
                // The matching public key restores the payload: the decryption is real.
                Assert.Equal(payload, Decrypt(pair.ToXmlString(false), key));
                // The product's public key does not: a key made with another pair is refused.
                Assert.NotEqual(payload, Decrypt(ProductPublicKey, key));
            }
        }

        [Fact]
        public void SettingsStartAtDefaultsAndRoundTripThroughTheWebPropertyBag()
        {
            // A host and port of its own, so this web starts with no saved settings and GetCurrent
            // reports defaults.
            SetRequest("http://settings-test.local:8380/_layouts/RenlaLio/Settings.aspx", "");
            SPWeb web = SPContext.Current.Web;
            PasswordResetSettings settings = PasswordResetSettings.GetCurrent(web);
            Assert.True(settings.IsDefault);
            Assert.Equal(EPasswordResetRequiredFields.Username, settings.RequiredFields);
            Assert.Equal(EPasswordReceiveType.ViaEmail, settings.PasswordReceiveType);
            Assert.True(settings.Enabled);
            Assert.Equal("noreply@company.com", settings.EmailFrom);

            settings.RequiredFields = EPasswordResetRequiredFields.UsernameOrEmail;
            settings.PasswordReceiveType = EPasswordReceiveType.EnableToManuallySet;
            settings.Enabled = false;
            settings.UnlockAccountAutomatically = true;
            settings.Domain = "localhost:3389";
            settings.AdminPassword = "secret";
            settings.Save(web);

            // Reloading through a new SPSite for the same URL makes the values come back through
            // storage rather than from the object that was changed.
            PasswordResetSettings reloaded = PasswordResetSettings.GetCurrent(new SPSite("http://settings-test.local:8380/").RootWeb);
            Assert.False(reloaded.IsDefault);
            Assert.Equal(EPasswordResetRequiredFields.UsernameOrEmail, reloaded.RequiredFields);
            Assert.Equal(EPasswordReceiveType.EnableToManuallySet, reloaded.PasswordReceiveType);
            Assert.False(reloaded.Enabled);
            Assert.True(reloaded.UnlockAccountAutomatically);
            Assert.Equal("localhost:3389", reloaded.Domain);
            Assert.Equal("secret", reloaded.AdminPassword);
        }

        [Fact]
        public void ConfirmationTokenIsAcceptedOnlyWithAFreshStamp()
        {
            // Builds a request carrying resetpassword=abc and, unless dt is null, a dt stamp, then
            // returns the token the product accepts from it.
            Func<string, string> token = dt =>
            {
                SetRequest("http://localhost:8380/_layouts/RenlaLio/PasswordReset.aspx", "resetpassword=abc" + (dt == null ? "" : "&dt=" + dt));
                return ConfirmationLinkImpl.GetConfirmationLinkToken(HttpContext.Current.Request, true);
            };
            // A stamp taken now is accepted. One 11 seconds old, one a minute ahead, a missing
            // stamp and a non-numeric stamp all give an empty string.
            Assert.Equal("abc", token(DateTime.Now.Ticks.ToString()));
            Assert.Equal("", token(DateTime.Now.AddSeconds(-11).Ticks.ToString()));
            Assert.Equal("", token(DateTime.Now.AddMinutes(1).Ticks.ToString()));
            Assert.Equal("", token(null));
            Assert.Equal("", token("not-a-number"));
        }

        [Fact]
        public void LoginNamesAreParsedIntoDomainAccountAndFormsUser()
        {
            string domain, account;
            // The login is split at the backslash into domain and account.
            Assert.True(AccountManager.ParseWindowLogin(@"corp\jsmith", out domain, out account));
            Assert.Equal("corp", domain);
            Assert.Equal("jsmith", account);
            // The claims prefix before the pipe is left out of the account.
            Assert.True(AccountManager.ParseWindowLogin(@"i:0#.w|corp\jsmith", out domain, out account));
            Assert.Equal("jsmith", account);
            // An empty domain part, or no backslash at all, makes parsing fail.
            Assert.False(AccountManager.ParseWindowLogin(@"\jsmith", out domain, out account));
            Assert.False(AccountManager.ParseWindowLogin("jsmith", out domain, out account));
            // A forms login keeps only the part after the last pipe, and a name without a pipe
            // comes back unchanged.
            Assert.Equal("jsmith", AccountManager.GetUserNameWithoutFBA("i:0#.f|prov|jsmith"));
            Assert.Equal("a:b", AccountManager.GetUserNameWithoutFBA("a:b"));
            Assert.Equal("jsmith", AccountManager.GetUserNameWithoutDomain(@"corp\jsmith"));
        }

        [Fact]
        public void DirectoryErrorsAreSplitIntoMessageAndCause()
        {
            var policy = new ADException(new Exception("The password does not meet the password policy requirements. (Exception from HRESULT: 0x800708C5)"));
            // The message keeps only the text before the parenthesis, trailing space included, and
            // the code inside the parenthesis sets the exception type.
            Assert.Equal("The password does not meet the password policy requirements. ", policy.Message);
            Assert.Equal(EPasswordExceptionType.DoesNotMeetPolicy, policy.PasswordExceptionType);

            var wrong = new ADException(new Exception("The specified network password is not correct. (Exception from HRESULT: 0x80070056)"));
            Assert.Equal(EPasswordExceptionType.IncorrectPassword, wrong.PasswordExceptionType);
            // Wrapping an ADException in another keeps its type.
            Assert.Equal(EPasswordExceptionType.IncorrectPassword, new ADException(wrong).PasswordExceptionType);

            var plain = new ADException(new Exception("Server is not operational"));
            // A message with no parenthesised code part is kept whole, and the type stays
            // Unspecified.
            Assert.Equal("Server is not operational", plain.Message);
            Assert.Equal(EPasswordExceptionType.Unspecified, plain.PasswordExceptionType);
        }
    }
}
