using System;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using NamedPipeRpc;
using NormeLor_Server;
using SharedData;
using Xunit;

namespace Service.Tests
{
    public class ServiceTests
    {
        // One encrypted request as the OS pipe would hand it to the server, the decrypted reply.
        private static string Exchange(TORVITRO_NPS server, string pipeName, string request)
        {
            var entropy = Encoding.UTF8.GetBytes(pipeName);
            var data = Protect.Encrypt(Encoding.UTF8.GetBytes(request), entropy);
            using (var serverEnd = new AnonymousPipeServerStream(PipeDirection.Out))
            using (var clientEnd = new AnonymousPipeClientStream(PipeDirection.In, serverEnd.ClientSafePipeHandle))
            {
                server.OnAsyncMessage(serverEnd, data, data.Length, 1);
                var buffer = new byte[RpcServer.SERVER_OUT_BUFFER_SIZE];
                int read = clientEnd.Read(buffer, 0, buffer.Length);
                Array.Resize(ref buffer, read);
                return Encoding.UTF8.GetString(Protect.Decrypt(buffer, entropy));
            }
        }

        [Fact]
        public void HostedComponentRunsMainEntryAnswersOnItsPipeAndSendsToTheMainWindow()
        {
            API_Storage.DataCenter.Processor = null;
            var component = new API_Storage.ComponentLoader();

            var server = Program.Host(component);

            Assert.Equal("After Process in API_Storage:Hello", Exchange(server, "MCXNPS_Storage", "Hello"));
            var sendData = (Delegate)typeof(API_Storage.ComponentLoader)
                .GetField("SendDataEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component);
            Assert.Equal(typeof(API).GetMethod(nameof(API.SendDataToMainUI)), sendData.Method);
        }

        [Fact]
        public void MainServicePipeWritesTheRegistryValueOfTheKindNamed()
        {
            const string key = @"HKEY_CURRENT_USER\SOFTWARE\NormeLor_Server.Tests";
            try
            {
                Assert.Equal("True", Encoding.UTF8.GetString(Program.MainSrvDataReceived(
                    Encoding.UTF8.GetBytes("SharedData;SetRegValue;" + key + ";CurrentTheme;string;Dark"))));
                Assert.Equal("True", Encoding.UTF8.GetString(Program.MainSrvDataReceived(
                    Encoding.UTF8.GetBytes("MainWindow;SetRegValue;" + key + ";OSDVer;dword;2"))));
                Assert.Equal("False", Encoding.UTF8.GetString(Program.MainSrvDataReceived(
                    Encoding.UTF8.GetBytes("MainWindow;GetRegValue;" + key + ";OSDVer;dword;3"))));

                Assert.Equal("Dark", Registry.GetValue(key, "CurrentTheme", null));
                Assert.Equal(2, Registry.GetValue(key, "OSDVer", null));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\NormeLor_Server.Tests", false);
            }
        }
    }
}
