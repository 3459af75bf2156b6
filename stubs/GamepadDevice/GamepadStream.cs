// Stand-in for the gamepad's HID stream: each packet written is answered as the pad answers it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using HidSharp;

namespace GamepadDevice
{
    public partial class GamepadStream : HidStream
    {
        private readonly Gamepad pad;
        // A reply leaves the pad at its next USB poll, a few milliseconds after the packet came in.
        private const int ReplyDelayMs = 8;
        private readonly BlockingCollection<Tuple<DateTime, byte[]>> replies = new BlockingCollection<Tuple<DateTime, byte[]>>();
        private readonly CancellationTokenSource closed = new CancellationTokenSource();
        private byte calibrationMode;

        public GamepadStream(Gamepad pad) : base(pad)
        {
            this.pad = pad;
            ReadTimeout = Timeout.Infinite;
        }

        /// <summary>Every packet written to the pad, in order.</summary>
        public List<byte[]> Written { get; } = new List<byte[]>();

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (closed.IsCancellationRequested)
                throw new IOException("The gamepad is gone.");
            var packet = new byte[count];
            Array.Copy(buffer, offset, packet, 0, count);
            lock (Written)
                Written.Add(packet);
            if (count > 4 && !pad.Silent)
                Answer(packet);
        }

        private void Answer(byte[] packet)
        {
            switch (packet[4])
            {
                case 0x04: // ReadProfile: ReadProfileAck with the bytes at offset
                    var offset = packet[6] * 256 + packet[7];
                    var reply = Report(0x05, packet[5], packet[6], packet[7], packet[8]);
                    Array.Copy(pad.Memory, offset, reply, 9, Math.Min((int)packet[8], 55));
                    Reply(reply);
                    break;
                case 0x21: // WriteProfile: stored at offset, then acknowledged
                    Array.Copy(packet, 9, pad.Memory, packet[6] * 256 + packet[7], Math.Min(packet[8], packet.Length - 9));
                    Reply(Report(0x06));
                    break;
                case 0x24: // SwitchMode: no reply of its own
                    pad.Mode = packet[5];
                    pad.MKeysFunction = packet[6];
                    break;
                case 0x26: // ReadGamepadMode
                    Reply(Report(0x27, pad.Mode, pad.MKeysFunction));
                    break;
                case 0xFD: // CalibrationControl: enter, complete, cancel, status
                    calibrationMode = (byte)(packet[5] == 0 || packet[5] == 3 ? 1 : 0);
                    Reply(Report(0xFE, calibrationMode, (byte)(packet[5] == 3 ? 0x1F : 0)));
                    break;
                case 0x28: // ResetDevice
                case 0x2C: // SetFeatureState
                case 0x2D: // DisableDevice
                case 0xE0: // RGBControl
                case 0x09: // SyncRGB
                    break;
                default:
                    Reply(Report(0x06));
                    break;
            }
        }

        private void Reply(byte[] report)
        {
            replies.Add(Tuple.Create(DateTime.UtcNow.AddMilliseconds(ReplyDelayMs), report));
        }

        private static byte[] Report(byte command, params byte[] data)
        {
            var report = new byte[64];
            report[0] = 0x0F;
            report[3] = 0x3C;
            report[4] = command;
            Array.Copy(data, 0, report, 5, data.Length);
            return report;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                if (!replies.TryTake(out var reply, ReadTimeout, closed.Token))
                    throw new TimeoutException();
                var wait = reply.Item1 - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                var report = reply.Item2;
                var length = Math.Min(count, report.Length);
                Array.Copy(report, 0, buffer, offset, length);
                return length;
            }
            catch (OperationCanceledException)
            {
                throw new IOException("The gamepad is gone.");
            }
        }

        public override void GetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override void SetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override void Flush() { }
        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }

        protected override void Dispose(bool disposing)
        {
            closed.Cancel();
            base.Dispose(disposing);
        }
    }
}
