/*
 * Sends messages to HID devices one at a time per device, with acknowledgement, timeout and
 * resend. Push creates a device's queue on first use, writes immediate messages straight away,
 * drops duplicates still waiting and signals the timer loop. The timer handler blocks until some
 * queue has data, then visits each device queue: a Waiting head is written and marked Sent, an
 * acknowledged head is dequeued, and a timed-out head is resent until a reset command goes out.
 * Messages received from a device mark the head of its queue as acknowledged.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Architecture.Models;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using TELBELIO.CalleRen.Core.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;

namespace TELBELIO.CalleRen.Core.Architecture
{
    public class CommandQueue
    {
        /// <summary>
        /// Timer period in milliseconds; the handler stops the timer while it works and restarts it
        /// in finally.
        /// </summary>
        private const int TimerInterval = 4;

        /// <summary>
        /// Resends allowed for one message before the device is sent a reset command.
        /// </summary>
        private const int MaxResendCount = 5;

        private static readonly object locker = new object();

        private static CommandQueue _instance = null;

        private System.Timers.Timer timer;

        private readonly AutoResetEvent dataAvailable;

        /// <summary>
        /// Lazily created with double-checked locking; creating the instance subscribes to the
        /// receive event and starts the timer.
        /// </summary>
        public static CommandQueue Instance
        {
            get
            {
                if (_instance == null)
                {

                    lock (locker)
                    {
                        if (_instance == null)
                    {
                            _instance = new CommandQueue();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Per-device state keyed by device id: the HID device and its pending message queue.
        /// </summary>
        private ConcurrentDictionary<string, QueueData> DeviceInfo = new ConcurrentDictionary<string, QueueData>();

        public CommandQueue()
        {
            dataAvailable = new AutoResetEvent(false);
            AppServices.Instance.OnReceiveMessage += Instance_OnReceiveMessage;

            timer = new System.Timers.Timer(TimerInterval);
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                timer.Stop();
                // Waits in one-second slices until any queue holds a message; Push sets
                // dataAvailable, which ends the wait early, and as an auto-reset event one signal
                // releases one wait.
                while (DeviceInfo.Count == 0 || DeviceInfo.All(x => x.Value.DeviceMessageQueue.Count == 0))
                {
                    if (dataAvailable.WaitOne(1000))
                        break;
                }
                foreach (var pair in DeviceInfo)
                {
                    ProcessQueue(pair.Key, pair.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ProcessQueue error: " + ex);
            }
            finally
            {
                // Restarting in finally keeps the loop running after a logged error.
                timer.Start();
            }
        }

        private void ProcessQueue(string deviceId, QueueData queueData)
        {
            // Only the head message is handled, so each device has one message in flight and later
            // ones wait behind it.
            if (queueData.DeviceMessageQueue.Count == 0)
                return;
            var message = queueData.DeviceMessageQueue.First();
            if (message == null)
                return;

            if (message.MessageStatus == MessageStatus.Waiting)
            {
                // SentTime starts the clock that IsTimeout reads.
                message.SentTime = DateTime.Now;
                message.MessageStatus = MessageStatus.Sent;
                try
                {
                    DeviceInfo[deviceId].Device.Write(message.Data);
                }
                catch (IOException e)
                {
                    // The status returns to Waiting, so the same message is written again on the
                    // next tick.
                    message.MessageStatus = MessageStatus.Waiting;
                    Logger.Error(e);
                    return;
                }
                // A message that needs no reply is marked Ack at once and is dequeued on a later
                // tick.
                if (!message.NeedAck)
                    message.MessageStatus = MessageStatus.Ack;
                Logger.Debug($"Sent({message.InnerId}): {BitConverter.ToString(message.Data)}");
                return;
            }

            if (message.MessageStatus == MessageStatus.Ack)
            {
                if (queueData.DeviceMessageQueue.Count > 0)
                {
                    // Removing the acknowledged head lets the next message be written on a later
                    // tick.
                    queueData.DeviceMessageQueue.TryDequeue(out var v);
                    Logger.Debug($"Dequeue({message.InnerId}): {BitConverter.ToString(v.Data)}");
                }
            }else if(message.MessageStatus == MessageStatus.Sent)
            {
                if (message.IsTimeout)
                {
                    // Example: a silent device gets the first write plus five resends, each after
                    // more than 1000 ms, then a reset; the message returns to Waiting without
                    // clearing ResendCount, so the next timeout after it is written again leads
                    // straight to another reset.
                    if (message.ResendCount >= MaxResendCount)
                    {
                        Logger.Warn("The device is unresponsive, try to reset");
                        // The reset is Immediate, so Push writes it at once instead of queuing it
                        // behind the stuck message.
                        Push(DeviceInfo[deviceId].DeviceInfo, DeviceMessage.Immediate(CommandType.ResetDevice));
                        message.MessageStatus = MessageStatus.Waiting;
                    }
                    else
                    {
                        // A failed write still counts as a resend, so the reset is reached.
                        try
                        {
                            DeviceInfo[deviceId].Device.Write(message.Data);
                        }
                        catch (IOException e)
                        {
                            Logger.Error(e);
                        }
                        message.SentTime = DateTime.Now;
                        message.ResendCount++;
                        Logger.Debug($"Resend({message.InnerId}): {BitConverter.ToString(message.Data)}");
                    }
                }
            }
        }

        private void Instance_OnReceiveMessage(DeviceInfo device, byte[] data)
        {
            // Replies for unknown devices or empty queues are ignored.
            if (!DeviceInfo.ContainsKey(device.DeviceId))
                return;

            if (DeviceInfo[device.DeviceId].DeviceMessageQueue.Count == 0)
                return;
            if (!DeviceInfo[device.DeviceId].DeviceMessageQueue.Any())
                return;

            // An incoming message whose fifth byte is one of these command values does not count
            // as a reply and leaves the head as it is.
            if (data[4] == 244
                || data[4] == 10
                || data[4] == 39)
                return;

            // Any other incoming message marks the current head Ack whatever its status, including
            // one still Waiting.
            var tmp = DeviceInfo[device.DeviceId].DeviceMessageQueue.FirstOrDefault();
            if (tmp != null)
                tmp.MessageStatus = MessageStatus.Ack;
        }

        /// <summary>
        /// Drops the device's queue with its pending messages; a later Push for the same id starts
        /// a new queue.
        /// </summary>
        public void RemoveDevice(string instanceId)
        {
            DeviceInfo.TryRemove(instanceId, out var v);
        }

        public void Push(DeviceInfo device, IEnumerable<byte[]> data)
        {
            // Each array becomes its own raw message, pushed in order.
            data.ToList().ForEach(x => Push(device, x));
        }
        
        public void Push(DeviceInfo device, params byte[] data)
        {
            if (!data.Any())
                throw new ArgumentException("push data cannot be empty");
            // Raw keeps the bytes as given, with no header added.
            Push(device, DeviceMessage.Raw(data));
        }

        public void Push(DeviceInfo device, DeviceMessage message)
        {
            if (device == null)
                throw new ArgumentNullException("push device cannot be null");

            // The queue is created on a device's first push and keeps the DeviceInfo from that
            // push.
            if (!DeviceInfo.ContainsKey(device.DeviceId))
            {
                DeviceInfo.TryAdd(device.DeviceId, new QueueData
                {
                    DeviceMessageQueue = new ConcurrentQueue<DeviceMessage>(),
                    DeviceInfo = device
                });
            }

            // Immediate messages skip the queue and acknowledgement; a failed write is only
            // logged.
            if (message.IsImmediate)
            {
                try
                {
                    DeviceInfo[device.DeviceId].Device.Write(message.Data);
                }catch(IOException ex)
                {
                    Logger.Warn($"The device is not connected: {ex}");
                }
                return;
            }

            // A message equal byte for byte to one still Waiting is dropped; one already Sent does
            // not block a duplicate.
            if (HasSameMessage(DeviceInfo[device.DeviceId].DeviceMessageQueue, message.Data))
            {
                Logger.Warn($"existed message({message.InnerId}): {BitConverter.ToString(message.Data)}");
                return;
            }
            DeviceInfo[device.DeviceId].DeviceMessageQueue.Enqueue(message);
            // Wakes the timer handler if it is waiting for data.
            dataAvailable.Set();
            Logger.Debug($"Enqueue({message.InnerId}): {BitConverter.ToString(message.Data)}");
        }

        private bool HasSameMessage(ConcurrentQueue<DeviceMessage> queue, byte[] aMsgToSend)
        {
            if (queue.Any(x => x.MessageStatus == MessageStatus.Waiting 
                && x.Data.SequenceEqual(aMsgToSend)))
                return true;
            return false;
        }
    }
}
