namespace Privevex.Noah.Modules
{
    /// <summary>
    /// Messages and fixed texts of ModuleAPI.
    /// </summary>
    internal static class NOAHStrings
    {
        /// <summary>Message of the ArgumentNullException for a null callback in Connect.</summary>
        internal const string DA0129 = "Parameter callback is null.";

        /// <summary>Logged when Connect fails.</summary>
        internal const string DA0130 = "Connecting the module to Noah failed.";

        /// <summary>The launch mode that starts a module with an action (see ModuleAPI.LaunchModule).</summary>
        internal const string A_NOAH0181 = "Action";
    }
}
