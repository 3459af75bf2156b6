using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using GamepadDevice;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELBELIO.Tests
{
    /// <summary>
    /// Plugs the gamepad stand-in in and out of the core the way DeviceListener reports a HID
    /// device: through its Added and Removed events.
    /// </summary>
    internal static class Pad
    {
        private static int plugCount;

        /// <summary>The pad plugged in last; each plug is a new device path unless one is given.</summary>
        public static Gamepad Device { get; private set; }

        static Pad()
        {
            AppServices.Instance.Initialize();
        }

        public static void Connect(string path = null)
        {
            if (AppServices.Instance.IsConnected)
                return;
            Device = new Gamepad(path ?? "gamepad-stand-in-" + ++plugCount) { ReleaseNumber = 0x0205 };
            Raise("Added", new DeviceInfo(Device, Device.GetReportDescriptor()));
            Assert.True(WaitUntil(() => !AppServices.Instance.IsProfileLoading && AppServices.Instance.CurrentProfile != null, 10000));
        }

        public static void Disconnect()
        {
            if (AppServices.Instance.IsConnected)
                Raise("Removed", AppServices.Instance.CurrentDevice);
        }

        private static void Raise(string eventName, DeviceInfo device)
        {
            EventField(DeviceListener.Instance, typeof(DeviceListener), eventName)?.DynamicInvoke(device);
        }

        private static Delegate EventField(object owner, Type declaringType, string eventName)
        {
            return (Delegate)declaringType.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>How many handlers an event holds; its field is declared on declaringType.</summary>
        public static int Handlers(object owner, Type declaringType, string eventName)
        {
            return EventField(owner, declaringType, eventName)?.GetInvocationList().Length ?? 0;
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs)
        {
            return SpinWait.SpinUntil(condition, timeoutMs);
        }

        public static byte[][] Written(byte command)
        {
            lock (Device.Stream.Written)
                return Device.Stream.Written.Where(x => x.Length > 4 && x[4] == command).ToArray();
        }
    }
}
