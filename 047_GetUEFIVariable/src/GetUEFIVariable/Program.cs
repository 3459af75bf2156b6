/*
 * Runs once: clears byte 1 of the firmware variable, then exits.
 */
using OmApSvcBroker.CS;

namespace GetUEFIVariable
{
    internal class Program
    {
        static void Main(string[] args)
        {
            WinAndFnChange.IsSupport_WinAndFnKeyTurnOff_Function();

        }
    }
}
