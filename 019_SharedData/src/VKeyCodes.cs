namespace SharedData
{
    /// <summary>
    /// Win32 virtual-key codes of the keys the screens send.
    /// </summary>
    public static partial class VKeyCodes
    {
        public const ushort VK_DOWN = 0x28;
    }
}
