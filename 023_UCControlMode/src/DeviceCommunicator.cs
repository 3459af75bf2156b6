/*
 * Serializes outgoing device commands: callers enqueue byte arrays and return at once, while one
 * long-running task takes them in FIFO order and passes each to the component loader's SendData.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace UC_ControlMode
{
    public class DeviceCommunicator
    {
        /// <summary>
        /// The queue has no size limit, so EnqueueData never blocks the caller.
        /// </summary>
        private readonly BlockingCollection<byte[]> _sendQueue = new BlockingCollection<byte[]>();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public DeviceCommunicator()
        {
            // Consumption starts when the object is constructed, on a dedicated long-running task.
            Task.Factory.StartNew(ProcessQueue, TaskCreationOptions.LongRunning);
        }

        public void EnqueueData(byte[] data)
        {
            _sendQueue.Add(data);
        }

        private void ProcessQueue()
        {
            // Blocks until an item arrives and handles them one at a time in order.
            foreach (var data in _sendQueue.GetConsumingEnumerable(_cts.Token))
            {
                // A failed send is logged and the loop goes on to the next item, so one error does
                // not stop later commands.
                try
                {
                    DataCenter.componentLoader.SendData(data);
                    DataCenter.Log("專屬執行緒 SendData 成功");
                }
                catch (Exception ex)
                {
                    DataCenter.Log("SendData 錯誤: " + ex.Message);
                }
            }
        }
    }
}
