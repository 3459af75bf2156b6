// Stands for 32feet.NET's InTheHand.Net.BluetoothAddress: a 48-bit device address compared by value.
namespace InTheHand.Net
{
    public sealed partial class BluetoothAddress
    {
        private readonly ulong value;

        public BluetoothAddress(ulong address)
        {
            value = address & 0xFFFFFFFFFFFFUL;
        }

        public override bool Equals(object obj)
        {
            return obj is BluetoothAddress other && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public static bool operator ==(BluetoothAddress a, BluetoothAddress b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(BluetoothAddress a, BluetoothAddress b)
        {
            return !(a == b);
        }

        /// <summary>Twelve hex digits, e.g. "001122AABBCC".</summary>
        public override string ToString()
        {
            return value.ToString("X12");
        }
    }
}
