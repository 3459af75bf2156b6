using System.IO.Pipes;
using System.Text;
using System.Threading;
using VelvoTro;
using Xunit;

namespace TELBELIO.Tests
{
    public class VelvoTroTests
    {
        [Fact]
        public void The_test_client_raises_what_the_server_writes_and_writes_back()
        {
            var name = "VelvoTro.Tests." + System.Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                var client = new TestClient();
                string received = null;
                client.DataReceived += (sender, e) => received = e.Data;
                client.CreateClient(name);
                server.WaitForConnection();

                var hello = Encoding.UTF8.GetBytes("hello");
                server.Write(hello, 0, hello.Length);
                Assert.True(SpinWait.SpinUntil(() => received != null, 5000));
                Assert.Equal("hello", received);

                client.WriteToServer("back");
                var buffer = new byte[16];
                Assert.Equal("back", Encoding.UTF8.GetString(buffer, 0, server.Read(buffer, 0, buffer.Length)));
            }
        }
    }
}
