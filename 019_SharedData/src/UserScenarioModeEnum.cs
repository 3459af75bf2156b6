namespace SharedData.Model
{
    /// <summary>
    /// Numeric values match the strings stored in the "Mode" registry value, for example "4"
    /// for Manual.
    /// </summary>
    public enum UserScenarioModeEnum
    {
        Non=0,
        HightPerformance=1,
        Balanced=2,
        SuperBattery=3,
        Manual=4,
        AI_Engine=5
    }
}
