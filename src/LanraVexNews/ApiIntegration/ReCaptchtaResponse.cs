/*
 * Holds the outcome of a reCAPTCHA verification: a success flag and a list of error codes, both
 * plain get/set over backing fields; ErrorCodes stays null until assigned.
 */
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.ApiIntegration
{
    public class ReCaptchtaResponse 
    {
        /// <summary>
        /// Result of request
        /// </summary>
        private bool _success;

        public bool Success
        {
            get { return _success; }
            set { _success = value; }
        }

        /// <summary>
        /// Possible error
        /// </summary>
        private List<string> _errorCodes;

        public List<string> ErrorCodes
        {
            get { return _errorCodes; }
            set { _errorCodes = value; }
        }
    }
}
