namespace UC_Battery
{
    /// <summary>The two skins of the screen; the value is the index into aryUIStyle.</summary>
    public enum UIStyle { Dark, Light }
}
