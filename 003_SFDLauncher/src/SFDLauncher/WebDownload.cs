using System;
using System.Net;

namespace SFDLauncher
{
    /// <summary>
    /// A WebClient for downloading files off the web with a configurable timeout
    /// </summary>
    public class WebDownload : WebClient
    {
        /// <summary>
        /// Time in milleseconds
        /// </summary>
        private int _timeout;

        /// <summary>
        /// Time in milleseconds
        /// </summary>
        public int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }

        /// <summary>
        /// Create the new WebDownload with a default timeout value = 20000
        /// </summary>
        public WebDownload() : base()
        {
            // 20000 ms is 20 seconds.
            _timeout = 20000;
        }

        /// <summary>
        /// Create the new WebDownload
        /// </summary>
        /// <param name="timeout">Time in milliseconds</param>
        public WebDownload(int timeout) : base()
        {
            this._timeout = timeout;
        }

        /// <summary>
        /// The timeout is copied onto each request when it is created, so changing Timeout affects
        /// only later downloads.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest wr = base.GetWebRequest(address);
            wr.Timeout = _timeout;
            return wr;
        }
    }
}
