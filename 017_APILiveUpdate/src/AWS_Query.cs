using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace API_LiveUpdate.AWS_Query
{
    /// <summary>
    /// Live Update's query of the vendor's update server (an API gateway): the request's JSON is
    /// posted there. The server and its signing keys are the vendor's and not part of the suite:
    /// the address below is a reserved name that answers nothing, so a scan ends in the
    /// engine's own "cannot reach the server" handling.
    /// </summary>
    public class ApiRequest
    {
        public const string ServerUrl = "https://update.vendor.example/liveupdate/query";
        public const string NtpServer = "time.windows.com";

        public class GatewayRequest
        {
            public string JsonData;
        }

        public GatewayRequest AwsApiGatewayRequest { get; } = new GatewayRequest();

        public WebResponse GetPostResponse(string product_title, string country_code, string type, string os)
        {
            var request = (HttpWebRequest)WebRequest.Create(ServerUrl);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 30000;
            byte[] body = Encoding.UTF8.GetBytes(AwsApiGatewayRequest.JsonData ?? "");
            using (var stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            return request.GetResponse();
        }

        // The network's time (SNTP), to tell a request refused for a skewed clock.
        public DateTime GetNtpTime()
        {
            var data = new byte[48];
            data[0] = 0x1B; // version 3, client
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.ReceiveTimeout = 3000;
                socket.Connect(new IPEndPoint(Dns.GetHostEntry(NtpServer).AddressList[0], 123));
                socket.Send(data);
                socket.Receive(data);
            }
            ulong seconds = (ulong)data[40] << 24 | (ulong)data[41] << 16 | (ulong)data[42] << 8 | data[43];
            ulong fraction = (ulong)data[44] << 24 | (ulong)data[45] << 16 | (ulong)data[46] << 8 | data[47];
            var utc = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(seconds * 1000 + fraction * 1000 / 0x100000000L);
            return utc.ToLocalTime();
        }
    }
}
