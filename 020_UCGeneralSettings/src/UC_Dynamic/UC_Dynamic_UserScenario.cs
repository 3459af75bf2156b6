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
    /// <summary>The fan-curve editor of the User Scenario screens (its namespace is imported; no member is called).</summary>
    public partial class FanCurveControl : System.Windows.Controls.UserControl
    {
    }
}
