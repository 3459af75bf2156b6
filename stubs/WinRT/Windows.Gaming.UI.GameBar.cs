// Stands for the Windows Runtime's Windows.Gaming.UI.GameBar: no Xbox Game Bar exists here, so it is
// never visible, never takes the input and never changes.
using System;

namespace Windows.Gaming.UI
{
    public static partial class GameBar
    {
        public static bool Visible => false;

        public static bool IsInputRedirected => false;

        public static event EventHandler<object> VisibilityChanged;
        public static event EventHandler<object> IsInputRedirectedChanged;
    }
}
