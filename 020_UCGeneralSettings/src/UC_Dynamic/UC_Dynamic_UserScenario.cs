namespace UC_UserScenario
{
    /// <summary>
    /// The User Scenario screens' share of UC_Dynamic (their screens import it statically; they
    /// call none of its members so far).
    /// </summary>
    public static partial class UC_Dynamic_UserScenario
    {
    }

    /// <summary>The confirmation dialog under the name the User Scenario screens use.</summary>
    public partial class MessWin : UC_Dynamic.MessWin
    {
    }
}

namespace UC_UserScenario.FanCurveControl
{
    // The namespace of the User Scenario screens' fan-curve editor, which they import; none of its types is used.
    internal static class NamespaceMarker { }
}
