using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace calraTia
{	/// <summary>
    /// Represents response from server.
    /// </summary>
    public class Response
    {	/// <summary>
        /// Represents response from server.
        /// </summary>
        public Response()
        {
        }

        /// <summary>
        /// Represents response from server.
        /// </summary>
        public Response(string ExC)
        {
            // No reply body exists here; ExT is looked up from the resource table using ExC as the
            // key, without placeholder substitution.
            this.resp = null;
            this.ExC = ExC;
            this.ExT = _GetExT(null);
        }

        /// <summary>
        /// Represents response from server.
        /// </summary>
        public Response(string resp, string ExC, string ExT)
        {
            this.resp = resp;
            this.ExC = ExC;
            this.ExT = ExT;
        }

        internal Response(ResponseException ex)
        {
            // The text is rebuilt from the code and its replacement values, so ExT comes from the
            // resources and not from the exception message.
            this.resp = ex.Response;
            this.ExC = ex.ErrCode;
            this.ExT = _GetExT(ex.Replacement);
            this.Exception = ex;
        }

        /// <summary>
        /// Xml or other depending on the type of service.
        /// </summary>
        public string resp { get; private set; }
        /// <summary>
        /// Code of error (when an error occurs) .
        /// </summary>
        public string ExC { get; private set; }
        /// <summary>
        /// Description of error.
        /// </summary>
        public string ExT { get; private set; }

        internal ResponseException Exception { get; private set; }

        /// <summary>
        /// Sets up response as ok.
        /// </summary>
        public void SetOkResponse(string response)
        {
            // Only ExC "0" counts as success in IsOkResponse, so any other code, or null, means
            // failure.
            ExC = "0";
            resp = response;
        }


        /// <summary>
        /// Return true - response is ok, in otherwise false.
        /// </summary>
        /// <returns>Return true - response is OK.</returns>
        public bool IsOkResponse()
        {
            return this.ExC == "0";
        }


        /// <summary>
        /// Looks up the resource string whose key equals ExC and fills "{0}", "{1}", ... in order,
        /// e.g. "{0} failed" with ["Send"] gives "Send failed". An empty or null code gives "", and
        /// an unknown key gives null.
        /// </summary>
        private string _GetExT(IList<string> replacement)
        {
            string ret = "";
            if (!String.IsNullOrEmpty(ExC))
            {
                ret = Resources.Errors.ResourceManager.GetString(ExC);
                if (ret != null && replacement != null && replacement.Count > 0)
                {
                    for (int i = 0; i < replacement.Count; i++)
                    {
                        ret = ret.Replace("{" + i + "}", replacement.ElementAt(i));
                    }
                }
            }
            return ret;
        }
    }
}
