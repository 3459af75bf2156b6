namespace SharedData.Utilities
{
    /// <summary>
    /// Components a screen asks the main window to go to (sent by name, see API.ActionType).
    /// </summary>
    public enum ModuleType
    {
        AiEngine
    }
}
