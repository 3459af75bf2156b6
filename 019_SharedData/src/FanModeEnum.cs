namespace SharedData.Model
{
    /// <summary>
    /// Numeric values match the strings stored in the "Fan" registry value: "1" for Auto and
    /// "3" for Advanced.
    /// </summary>
    public enum FanModeEnum
    {
        Non = 0,
        Auto=1,
        CoolerBoost = 2,
        Advanced =3
    }
}
