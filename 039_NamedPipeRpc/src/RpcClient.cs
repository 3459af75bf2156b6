/*
 * Client end of a local or remote named pipe that trades one request message for one reply
 * message. A constructor only builds the stream, and a Connect overload must run before Send; it
 * switches the pipe to message read mode so each Read returns at most one server message. Send
 * writes the request, blocks on a single Read into a 1 MiB buffer and returns a copy trimmed to
 * the bytes read. Exists checks the local pipe namespace without connecting. Close disposes the
 * stream, so this instance cannot be reconnected afterwards.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;

namespace NamedPipeRpc
{
    public class RpcClient
    {
        /// <summary>
        /// Send rejects requests of this size or larger, so the largest accepted request is 1048575
        /// bytes.
        /// </summary>
        public const int SERVER_IN_BUFFER_SIZE = 1048576;
        public const int SERVER_OUT_BUFFER_SIZE = 1048576;
        private NamedPipeClientStream m_pipe;

        public RpcClient(string serverName, string pipename)
        {
            m_pipe = new NamedPipeClientStream(serverName, pipename, PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous);
        }

        public RpcClient(string pipename)
        {
            m_pipe = new NamedPipeClientStream(".", pipename, PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous);
        }

        public PipeStream Connect(int timeout)
        {
            m_pipe.Connect(timeout);
            // ReadMode can only be set on a connected pipe, which is why it follows Connect.
            m_pipe.ReadMode = PipeTransmissionMode.Message;

            return m_pipe;
        }

        public bool Connect()
        {
            try
            {
                m_pipe.Connect(2000);  // 设置超时时间为2秒
                m_pipe.ReadMode = PipeTransmissionMode.Message;
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Connection failed: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Probes whether a local pipe with this name accepts a connection within 2 seconds, using
        /// a throwaway client that is always closed. This instance's own pipe is left untouched.
        /// </summary>
        public bool Connect(string pipename)
        {
            try
            {
                var tmppipe = new RpcClient(".", pipename);
                try
                {
                    tmppipe.Connect(2000);
                }
                finally
                {
                    tmppipe.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Connection failed: {ex}");
            }
            return false;
        }

        public bool IsConnected()
        {
            return m_pipe != null && m_pipe.IsConnected;
        }

        public void Close()
        {
            if (m_pipe != null)
            {
                m_pipe.Close();
                m_pipe.Dispose();
            }
        }

        public byte[] Send(byte[] messageByte)
        {
            if (messageByte.Length >= SERVER_IN_BUFFER_SIZE)
            {
                throw new ArgumentException("Message size exceeds server buffer limit.");
            }
            m_pipe.Write(messageByte, 0, messageByte.Length);

            // The reply is taken with one Read call, so at most this many bytes of it are
            // returned.
            byte[] resultByte = new byte[SERVER_OUT_BUFFER_SIZE];
            try
            {
                // 读取响应
                int bytesRead = m_pipe.Read(resultByte, 0, resultByte.Length);
                byte[] result = new byte[bytesRead];
                Array.Copy(resultByte, 0, result, 0, bytesRead);
                Console.WriteLine($"Server response length: {bytesRead}");
                Console.WriteLine($"Server response: {Encoding.UTF8.GetString(resultByte, 0, bytesRead)}");
                return result;
            }
            catch (Exception e)
            {
                // Read failures come back as UTF-8 text instead of an exception, so callers cannot
                // tell them apart from a reply by the return type alone.
                return Encoding.UTF8.GetBytes("Exception:" + e);
            }
        }

        public static bool Exists(string pipeName)
        {
            try
            {
                // 在 Windows 系统上，所有命名管道都列在 \\.\pipe\ 这个 "虚拟目录" 下。
                // 此方法列出该目录下的所有条目。
                string[] pipeFiles = Directory.GetFiles(@"\\.\pipe\");

                // 构造我们想要查找的完整管道路径
                string targetPipePath = @"\\.\pipe\" + pipeName;

                // 检查是否存在一个路径与我们要找的管道路径匹配（忽略大小写）
                return pipeFiles.Any(p => p.Equals(targetPipePath, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Check pipe existence failed: {ex.Message}");
                return false;
            }
        }
    }
}
