using System;
using System.IO.Pipes;
using System.Text;
using NamedPipeRpc;
using Xunit;

namespace SharedData.Tests
{
    public class NamedPipeRpcTests
    {
        // The server side as the OS pipe would drive it: one encrypted request in, the reply read back
        // from the pipe the callback writes to.
        private static byte[] Exchange(TORVITRO_NPS server, byte[] request, out bool pipeOpen)
        {
            using (var serverEnd = new AnonymousPipeServerStream(PipeDirection.Out))
            using (var clientEnd = new AnonymousPipeClientStream(PipeDirection.In, serverEnd.ClientSafePipeHandle))
            {
                server.OnAsyncMessage(serverEnd, request, request.Length, 1);
                pipeOpen = serverEnd.IsConnected && serverEnd.CanWrite;
                if (!pipeOpen)
                    return null;
                // The reply is written asynchronously, in one write.
                var buffer = new byte[RpcServer.SERVER_OUT_BUFFER_SIZE];
                int read = clientEnd.Read(buffer, 0, buffer.Length);
                Array.Resize(ref buffer, read);
                return buffer;
            }
        }

        private static TORVITRO_NPS StartedServer(string pipeName, Func<byte[], byte[]> handler)
        {
            var server = new TORVITRO_NPS();
            server.DataReceivedEvent += data => handler(data);
            try { server.Start(pipeName); }
            catch (Exception) { } // Mono has no Message-mode pipes; the callback logic does not need them.
            return server;
        }

        [Fact]
        public void RequestEncryptedForThePipeIsDecryptedAnsweredAndEncryptedBack()
        {
            const string pipe = "MCXNPS_Test";
            var server = StartedServer(pipe, data => Encoding.UTF8.GetBytes("re:" + Encoding.UTF8.GetString(data)));

            var request = Protect.Encrypt(Encoding.UTF8.GetBytes("GetTime"), Encoding.UTF8.GetBytes(pipe));
            var reply = Exchange(server, request, out bool open);

            Assert.True(open);
            Assert.Equal("re:GetTime", Encoding.UTF8.GetString(Protect.Decrypt(reply, Encoding.UTF8.GetBytes(pipe))));
        }

        [Fact]
        public void RequestWithAnotherEntropyClosesThePipeWithoutCallingTheHandler()
        {
            bool called = false;
            var server = StartedServer("MCXNPS_Test", data => { called = true; return data; });

            var request = Protect.Encrypt(Encoding.UTF8.GetBytes("GetTime"), Encoding.UTF8.GetBytes("MCXNPS_Other"));
            Exchange(server, request, out bool open);

            Assert.False(open);
            Assert.False(called);
        }
    }
}
