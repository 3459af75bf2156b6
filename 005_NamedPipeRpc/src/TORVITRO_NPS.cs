/*
 * Adapts RpcServer's callbacks into events and turns each connection into an encrypted
 * request-reply channel. OnAsyncMessage unprotects the incoming bytes with DPAPI and the entropy
 * chosen in Start, then passes them to one subscribed handler. It protects the handler's reply
 * with the same entropy and writes it back asynchronously. A failure to unprotect or protect
 * closes the pipe. Start must run before any client can connect, and each Start opens 29 listening
 * instances.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace NamedPipeRpc
{
    public class TORVITRO_NPS : IServerCallback
    {
        public class DataReceivedEventArgs : EventArgs
        {
            public string Sender { get; set; }
            public string Message { get; set; }
            public byte[] Data { get; set; }
            public object State { get; set; }
        }

        public class ClientConnectedEventArgs : EventArgs
        {
            public object State { get; set; }
        }

        public class ClientDisconnectedEventArgs : EventArgs
        {
            public object State { get; set; }
        }

        public delegate byte[] DataReceivedEventHandler(byte[] data);
        public delegate byte[] DataAndStateReceivedEventHandler(DataReceivedEventArgs args);
        public delegate void ClientConnectedEventHandler(ClientConnectedEventArgs args);
        public delegate void ClientDisconnectedEventHandler(ClientDisconnectedEventArgs args);
        public event DataReceivedEventHandler DataReceivedEvent;
        public event DataAndStateReceivedEventHandler DataAndStateReceivedEvent;
        public event ClientConnectedEventHandler ClientConnectedEvent;
        public event ClientDisconnectedEventHandler ClientDisconnectedEvent;

        RpcServer m_srv = null;
        /// <summary>
        /// Connection counter. Interlocked increments give each connection a distinct number
        /// starting at 1, which is used as its state.
        /// </summary>
        int m_count = 0;
        string m_pipename = null;
        byte[] m_entropy = null;

        public void Start(string pipeName)
        {
            m_pipename = pipeName;

            // The client must protect its requests with the same entropy bytes, here the UTF-8
            // encoding of the pipe name.
            m_entropy = Encoding.UTF8.GetBytes(pipeName);

            m_srv = new RpcServer(m_pipename, this, 29);
        }

        public void Start(string pipeName, string secretKey)
        {
            this.m_pipename = pipeName;

            // 如果没有提供 secretKey，则回退到使用 pipeName 作为熵，
            // 以保证向后兼容性。
            if (string.IsNullOrEmpty(secretKey))
            {
                this.m_entropy = Encoding.UTF8.GetBytes(pipeName);
            }
            else
            {
                // 对提供的 secretKey 进行哈希，使其长度均匀（例如 SHA-256 的 32 字节），
                // 因为 DPAPI 在内部可能会对熵进行处理。
                using (var sha256 = new System.Security.Cryptography.SHA256Managed())
                {
                    // SHA-256 turns a key of any length into 32 bytes of entropy; the client must
                    // derive the same bytes.
                    this.m_entropy = sha256.ComputeHash(Encoding.UTF8.GetBytes(secretKey));
                }
            }

            this.m_srv = new RpcServer(this.m_pipename, this, 29);
        }


        public void Stop()
        {
            if (m_srv != null)
            {
                m_srv.Stop();
            }
        }

        public void OnAsyncConnect(System.IO.Pipes.PipeStream pipe, out object state)
        {
            // state holds a boxed int, which is why the disconnect and failure logs cast it back
            // with (int).
            int c = System.Threading.Interlocked.Increment(ref m_count);
            Console.WriteLine(m_pipename + " : Connected: " + c);
            state = c;

            // 调用客户端连接回调函数
            if (ClientConnectedEvent != null)
            {
                var connectedEventArgs = new ClientConnectedEventArgs
                {
                    State = state
                };
                ClientConnectedEvent(connectedEventArgs);
            }
        }

        public void OnAsyncDisconnect(System.IO.Pipes.PipeStream pipe, object state)
        {
            Console.WriteLine(m_pipename + " : Disconnected: " + (int)state);

            // 调用客户端断开连接回调函数
            if (ClientDisconnectedEvent != null)
            {
                var disconnectedEventArgs = new ClientDisconnectedEventArgs
                {
                    State = state
                };
                ClientDisconnectedEvent(disconnectedEventArgs);
            }
        }

        public void OnAsyncMessage(System.IO.Pipes.PipeStream pipe, byte[] data, int bytes, object state)
        {
            // Only the first bytes entries hold this message, and the rest of RpcServer's 1 MiB
            // buffer is stale. The buffer is also reused by the next read, so the message is
            // copied out.
            byte[] encryptedData = new byte[bytes];
            Array.Copy(data, 0, encryptedData, 0, bytes);

            // 使用加密函数来解密数据
            byte[] receivedData = Protect.Decrypt(encryptedData, m_entropy);

            // 检查解密是否失败，如果失败，则不处理数据，直接关闭管道
            if (receivedData == null)
            {
                Console.WriteLine(m_pipename + " : Decryption failed (corrupt data or bad key). Closing connection for state: " + (int)state);
                // Closing here makes RpcServer's next BeginRead find the pipe disconnected, which
                // raises the disconnect callback and unregisters the pipe.
                pipe.Close();
                return;
            }

            byte[] decryptedData = null;
            // Only one event runs. DataReceivedEvent takes precedence if both are subscribed, and
            // with several subscribers to one event the last one's return value becomes the reply.
            // With no subscriber the request is echoed back.
            if (DataReceivedEvent != null)
            {
                // 调用不带状态信息的事件处理程序
                decryptedData = DataReceivedEvent(receivedData);
            }
            else if (DataAndStateReceivedEvent != null)
            {
                DataReceivedEventArgs dataReceivedEventArgs = new DataReceivedEventArgs { Data = receivedData, State = state };
                // 调用带有状态信息的事件处理程序
                decryptedData = DataAndStateReceivedEvent(dataReceivedEventArgs);
            }
            else
            {
                decryptedData = receivedData;
            }

            // 使用加密函数来加密数据
            byte[] encryptedResponseData = Protect.Encrypt(decryptedData, m_entropy);

            // 检查加密是否失败，如果失败，则关闭管道
            if (encryptedResponseData == null)
            {
                Console.WriteLine(m_pipename + " : Encryption failed. Closing connection for state: " + (int)state);
                pipe.Close();
                return;
            }

            // 获取加密后的响应数据长度
            int encryptedResponseSize = encryptedResponseData.Length;

            try
            {
                // 使用异步写入方式发送加密后的数据
                pipe.BeginWrite(encryptedResponseData, 0, encryptedResponseSize, OnAsyncWriteComplete, pipe);
            }
            catch (Exception)
            {
                pipe.Close();
            }
        }

        /// <summary>
        /// Write errors are dropped here; a broken pipe shows up as a failed read in RpcServer's
        /// loop.
        /// </summary>
        private void OnAsyncWriteComplete(IAsyncResult result)
        {
            try
            {
                ((System.IO.Pipes.PipeStream)result.AsyncState).EndWrite(result);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Console.SetOut is process-wide, so Protect's error lines and every other console write
        /// also go to the new writer. A null writer leaves output unchanged.
        /// </summary>
        public void RedirectLogTo(System.IO.TextWriter textWriter)
        {
            if (textWriter != null)
            {
                Console.SetOut(textWriter);
            }
        }
    }
}
