using System;
using System.Net;

namespace API_LiveUpdate
{
    // A WebClient whose requests give up after Timeout milliseconds.
    internal class WebClientWithTimeout : WebClient
    {
        public int Timeout { get; set; } = 100000;

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
                request.Timeout = Timeout;
            return request;
        }
    }
}
