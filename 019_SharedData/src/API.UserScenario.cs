namespace SharedData
{
    public static partial class API
    {
        /// <summary>
        /// Actions of the main window's pipe commands, sent by name as "action;argument".
        /// </summary>
        public enum ActionType
        {
            ForwardToComponent
        }

        /// <summary>
        /// The first field of a command to a service component ("Set;command;value").
        /// </summary>
        public enum FuncType
        {
            Set
        }
    }
}
