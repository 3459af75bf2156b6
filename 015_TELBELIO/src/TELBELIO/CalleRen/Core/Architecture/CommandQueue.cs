/*
 * Sends queued byte packets to HID devices one at a time per device and waits for each reply
 * before moving on. Push adds messages to a per-device ConcurrentQueue kept in the DeviceInfo
 * dictionary and signals dataAvailable. A 4 ms timer then calls ProcessQueue for each device, and
 * that call advances only the head message by one step. Replies raised by
 * AppServices.OnReceiveMessage mark the head Ack when they match it. A head that keeps timing out
 * is dropped after MaxResendCount resends; OnMessageFailed is then raised and a ResetDevice
 * command is written at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Architecture.Models;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using TELBELIO.CalleRen.Core.Services;

namespace TELBELIO.CalleRen.Core.Architecture
{
    public class CommandQueue
    {
        static readonly object locker = new object();
        private static CommandQueue _instance = null;

        private System.Timers.Timer timer;
        private readonly AutoResetEvent dataAvailable;
        private const Int32 TimerInterval = 4;
        /// <summary>
        /// After its first write, a message gets up to five resends. At the first timeout after the
        /// fifth it fails, roughly 6 s after that first write, since each wait must exceed
        /// TimeoutMilliseconds (1000 ms).
        /// </summary>
        private const Int32 MaxResendCount = 5;
        /// <summary>
        /// Raised on the timer thread with the dequeued message once that message has run out of
        /// resends.
        /// </summary>
        public event Action<DeviceInfo, DeviceMessage> OnMessageFailed;
        /// <summary>
        /// Created lazily with double-checked locking. The constructor is also public, and each
        /// instance made through it subscribes to OnReceiveMessage and runs its own timer.
        /// </summary>
        public static CommandQueue Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (locker)
                    {
                        if (_instance == null) { _instance = new CommandQueue(); }
                    }
                }

                return _instance;
            }
        }
        /// <summary>
        /// Keyed by DeviceInfo.DeviceId; RemoveDevice uses the same key. The field shares its name
        /// with the DeviceInfo type.
        /// </summary>
        private ConcurrentDictionary<String, QueueData> DeviceInfo = new ConcurrentDictionary<String, QueueData>();

        public CommandQueue()
        {
            dataAvailable = new AutoResetEvent(false);
            AppServices.Instance.OnReceiveMessage += Instance_OnReceiveMessage;

            timer = new System.Timers.Timer(TimerInterval);
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        private void Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            try
            {
                // The timer stays stopped while this handler runs, so ticks never overlap, and the
                // next tick comes 4 ms after this one finishes.
                timer.Stop();

                // Blocks the timer thread while no queue holds a message, waking when Push sets
                // dataAvailable or every second to check again.
                while (DeviceInfo.Count == 0 || DeviceInfo.All(x => x.Value.DeviceMessageQueue.Count == 0))
                {
                    if (dataAvailable.WaitOne(1000))
                        break;
                }

                // Devices take turns within a tick, so one device waiting on a reply does not hold
                // up the others.
                foreach (var device in DeviceInfo)
                {
                    ProcessQueue(device.Key, device.Value);
                }
            }
            catch (Exception ex) 
            {
                Logger.Error("ProcessQueue error: " + ex);
            }
            finally
            {
                timer.Start();
            }
        }
        
        /// <summary>
        /// One step per tick: Waiting is written and becomes Sent, or Ack at once when no reply is
        /// needed; Ack is dequeued; Sent and timed out is resent. So a message takes at least two
        /// ticks to leave the queue.
        /// </summary>
        private void ProcessQueue(string deviceId, QueueData queueData)
        {
            if (queueData.DeviceMessageQueue.Count == 0)
                return;

            // Only the head is examined; a null head ends this tick for the device.
            if (!queueData.DeviceMessageQueue.TryPeek(out var deviceMessage) || deviceMessage == null)
                return;

            if (deviceMessage.MessageStatus == MessageStatus.Waiting)
            {
                // Marked Sent before the write, so a reply that comes in before Write returns is not
                // overwritten. Starts the DeviceMessage.TimeoutMilliseconds window that IsTimeout
                // measures.
                deviceMessage.SentTime = DateTime.Now;
                deviceMessage.MessageStatus = MessageStatus.Sent;
                try
                {
                    DeviceInfo[deviceId].Device.Write(deviceMessage.Data);
                }
                catch (System.IO.IOException ex)
                {
                    // On IOException the status returns to Waiting, so the same write is tried
                    // again on the next tick with no count.
                    deviceMessage.MessageStatus = MessageStatus.Waiting;
                    Logger.Error(ex);
                    return;
                }

                if (!deviceMessage.NeedAck)
                    deviceMessage.MessageStatus = MessageStatus.Ack;

                Logger.Debug("Sent(" + Describe(deviceMessage) + "): " + BitConverter.ToString(deviceMessage.Data));
            }
            else if (deviceMessage.MessageStatus == MessageStatus.Ack)
            {
                // Removes the head found Ack by the peek above; the next message starts on a later
                // tick.
                if (queueData.DeviceMessageQueue.Count > 0 && queueData.DeviceMessageQueue.TryDequeue(out var msg))
                {
                    Logger.Debug("Dequeue(" + Describe(msg) + "): " + BitConverter.ToString(msg.Data));
                }
            }
            else if (deviceMessage.MessageStatus == MessageStatus.Sent && deviceMessage.IsTimeout)
            {
                if (deviceMessage.ResendCount >= MaxResendCount)
                {
                    Logger.Warn("Failed(" + Describe(deviceMessage) + "): max resend reached, try to reset");
                    // The failed message is taken off before the reset is pushed, so the next
                    // queued message starts fresh on a following tick.
                    if (queueData.DeviceMessageQueue.TryDequeue(out var msg))
                    {
                        OnMessageFailed?.Invoke(queueData.DeviceInfo, msg);
                    }
                    // ResetDevice is built with Immediate, so Push writes it directly, without
                    // queueing or waiting for a reply.
                    Push(DeviceInfo[deviceId].DeviceInfo, DeviceMessage.Immediate(CommandType.ResetDevice));
                    return;
                }

                // An IOException here is logged, and the attempt still counts toward the
                // resend limit, so SentTime and ResendCount are updated either way.
                try
                {
                    DeviceInfo[deviceId].Device.Write(deviceMessage.Data);
                }
                catch (System.IO.IOException ex)
                {
                    Logger.Error(ex);
                }
                deviceMessage.SentTime = DateTime.Now;
                deviceMessage.ResendCount += 1;
                Logger.Debug($"Resend({Describe(deviceMessage)}, count={deviceMessage.ResendCount}): {BitConverter.ToString(deviceMessage.Data)}");
            }
        }

        private void Instance_OnReceiveMessage(DeviceInfo device, Byte[] data)
        {
            // Replies that arrive for a device never pushed to, or while its queue is empty, are
            // dropped.
            if (!this.DeviceInfo.ContainsKey(device.DeviceId) || this.DeviceInfo[device.DeviceId].DeviceMessageQueue.Count == 0 || !this.DeviceInfo[device.DeviceId].DeviceMessageQueue.Any())
                return;

            if (!this.DeviceInfo[device.DeviceId].DeviceMessageQueue.TryPeek(out DeviceMessage aMsgAck))
                return;

            if (aMsgAck != null)
            {
                var receiveTag = DeviceMessage.CreateDebugTag(data);
                // Only the current head is tested. For a message without an AckMatcher, any reply
                // longer than four bytes counts unless IsDefaultAck rejects its byte 4.
                if (aMsgAck.IsAckMatched(data))
                {
                    aMsgAck.MessageStatus = MessageStatus.Ack;
                    Logger.Debug("Ack(" + Describe(aMsgAck) + " <= " + receiveTag + ")");
                }
                else
                {
                    Logger.Debug("UnmatchedReceive(" + Describe(aMsgAck) + " <= " + receiveTag + "): " + BitConverter.ToString(data));
                }
            }
        }

        public void RemoveDevice(string instanceId)
        {
            // Drops the device's queue along with any pending messages; no OnMessageFailed is
            // raised for them.
            DeviceInfo.TryRemove(instanceId, out var _);
        }

        public void RemoveMessages(DeviceInfo device, Func<DeviceMessage, bool> predicate)
        {
            if (device == null || predicate == null)
                return;

            if (!DeviceInfo.TryGetValue(device.DeviceId, out var queueData))
                return;

            // Drains the whole queue and puts the kept messages back in their original order, so
            // removing the head lets the next message start on a later tick.
            var retain = new List<DeviceMessage>();
            var removed = 0;
            while (queueData.DeviceMessageQueue.TryDequeue(out var message))
            {
                if (predicate(message))
                {
                    removed += 1;
                }
                else
                {
                    retain.Add(message);
                }
            }

            foreach (var message in retain)
            {
                queueData.DeviceMessageQueue.Enqueue(message);
            }

            if (removed > 0)
            {
                Logger.Warn($"RemoveMessages(device={device.DeviceId}, count={removed})");
            }
        }

        public void Push(DeviceInfo device, IEnumerable<Byte[]> data)
        {
            // Each array is pushed as its own Raw message, so the duplicate check applies item by
            // item.
            var dataList = data.ToList();
            Logger.Debug($"EnqueueBatch(count={dataList.Count})");
            dataList.ForEach(x => Push(device, x));
        }

        public void Push(DeviceInfo device, params Byte[] data)
        {
            if (!data.Any())
                throw new ArgumentException("push data cannot be empty");
            // Raw keeps the bytes unchanged and attaches a reply matcher when they form a
            // ReadProfile request.
            Push(device, DeviceMessage.Raw(data));
        }
        
        public void Push(DeviceInfo device, DeviceMessage message)
        {
            if (device == null)
                throw new ArgumentNullException("push device cannot be null");

            // The first push for a DeviceId creates its queue with this DeviceInfo. Later pushes
            // for the same id keep using the stored DeviceInfo and its HidStream.
            if (!this.DeviceInfo.ContainsKey(device.DeviceId))
            {
                this.DeviceInfo.TryAdd(device.DeviceId, new QueueData
                {
                    DeviceMessageQueue = new ConcurrentQueue<DeviceMessage>(),
                    DeviceInfo = device
                });
            }

            // Immediate messages skip the queue, the duplicate check and ack tracking. A failed
            // write is only logged and is not retried.
            if (message.IsImmediate)
            {
                try
                {
                    this.DeviceInfo[device.DeviceId].Device.Write(message.Data);
                }
                catch(System.IO.IOException ex)
                {
                    Logger.Warn($"The device is not connected: {ex}");
                }
                return;
            }

            // Only still-Waiting messages with equal bytes count as duplicates. A copy of a
            // message already Sent is queued again.
            if (HasSameMessage(this.DeviceInfo[device.DeviceId].DeviceMessageQueue, message.Data))
            {
                Logger.Warn("existed message(" + Describe(message) + "): " + BitConverter.ToString(message.Data));
                return;
            }
            
            this.DeviceInfo[device.DeviceId].DeviceMessageQueue.Enqueue(message);
            // Wakes the wait loop in Timer_Elapsed if it is blocked.
            dataAvailable.Set();
            Logger.Debug("Enqueue(" + Describe(message) + "): " + BitConverter.ToString(message.Data));
        }

        private bool HasSameMessage(ConcurrentQueue<DeviceMessage> queue, byte[] aMsgToSend)
        {
            // Any enumerates a moment-in-time snapshot of the ConcurrentQueue, so a concurrent
            // Enqueue or TryDequeue does not make it throw.
            if (queue.Any(x => x.MessageStatus == MessageStatus.Waiting && x.Data.SequenceEqual(aMsgToSend)))
            {
                return true;
            }
            return false;
        }

        private static string Describe(DeviceMessage message)
        {
            if (message == null)
                return "null";
            // Messages made by Immediate show InnerId 0, since Immediate sets none.
            return $"{message.InnerId}, {message.DebugTag ?? DeviceMessage.CreateDebugTag(message.Data)}";
        }
    }
}
