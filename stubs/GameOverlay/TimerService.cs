// Stand-in for GameOverlay.TimerService: high precision timers are a Windows setting; nothing to do here.
namespace GameOverlay
{
    public static partial class TimerService
    {
        public static bool EnableHighPrecisionTimers()
        {
            return true;
        }
    }
}
