/*
 * Wraps an exception and derives a short Message and an EPasswordExceptionType from its text. The
 * text before the last '(' that precedes "HRESULT:" becomes the message, and two known code values
 * select the type. Wrapping an ADException copies its message and type.
 */
using System;
using RenlaLio.Layouts.RenlaLio;

namespace RenlaLio.RenlaLio {
    /// <summary>
    /// The inner exception must not be null, because Init reads its Message.
    /// </summary>
    public class ADException : System.Exception {       
        // Fields
        string _message;
        EPasswordExceptionType _type;

        // Methods
        public ADException(Exception innerException)
            : base("", innerException) {

            this._message = "";
            this.Init();
        }

        // Properties
        public override string Message {
            get {
                return this._message;
            }
        }

        public EPasswordExceptionType PasswordExceptionType {
            get {
                return this._type;
            }
        }

        private void Init() {
            // Copies the message and type, so wrapping an ADException again keeps the parsed
            // values.
            if (base.InnerException is ADException) {
                ADException exception = (ADException)base.InnerException;
                this._type = exception._type;
                this._message = exception._message;
            }
            else {
                string strErrMsg = base.InnerException.Message;
                string strCommonMsg = strErrMsg;

                // For "Bad (Exception from HRESULT: 0x80070056)", the message becomes "Bad " and
                // the code is the text after "HRESULT:", without the final character, trimmed.
                int ipos = strErrMsg.IndexOf("HRESULT:");
                if (ipos != -1) {
                    string strErrCommon = strErrMsg.Substring(0, ipos);
                    int ipos2 = strErrCommon.LastIndexOf('(');
                    if (ipos2 != -1) {
                        strCommonMsg = strErrCommon.Substring(0, ipos2);

                        ipos2 = ipos + "HRESULT:".Length;
                        string strHresult = strErrMsg.Substring(ipos2, strErrMsg.Length - ipos2 - 1).Trim();

                        // Any code not listed leaves _type at its default value. A message with no
                        // "HRESULT:", or no '(' before it, is kept whole.
                        switch (strHresult) {
                            case "0x80070056":
                                _type = EPasswordExceptionType.IncorrectPassword;
                                break;
                            case "0x800708C5":
                                _type = EPasswordExceptionType.DoesNotMeetPolicy;
                                break;
                        }

                    }
                }
                _message = strCommonMsg;

            }
        }
    }
}
