using System;
using System.ServiceModel.Web;
using System.Runtime.Serialization.Json;

namespace MivaDex.TaldaVio
{
    /// <summary>
    /// The event args data of request status code and error messages.
    /// </summary>
    public class RequestResult : EventArgs
    {
        private int _statusCode = 0;
        private string _errorMessage = "";

        /// <summary>
        /// Return status code of a register device or login try.
        /// </summary>
        public int StatusCode 
        {
            get
            {
                return _statusCode;
            }
            internal set
            {
                _statusCode = value;
            }
        }

        /// <summary>
        /// Return error messages of the login or device registration process
        /// </summary>
        public string ErrorMessage 
        {
            get
            {
                return _errorMessage;
            }
            internal set
            {
                _errorMessage = value;
            }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        public RequestResult()
        {
            StatusCode = 0;
            ErrorMessage = "";
        }
    }
}
