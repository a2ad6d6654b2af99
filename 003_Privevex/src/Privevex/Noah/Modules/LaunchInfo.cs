using System;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// What the module was started with (ModuleAPI.GetLaunchInfo): the values of its command line
    /// and, once connected, the launch data from the server and the action or unbound action the
    /// command line names.
    /// </summary>
    public class LaunchInfo
    {
        /// <summary>Warning delegates; Dispose clears them.</summary>
        internal Delegate m_Warning;
        internal Delegate m_WarningEx;
        internal Delegate m_WarningExEx;

        /// <summary>The module id from the command line; null when not supplied.</summary>
        public int? ModuleId { get; internal set; }

        /// <summary>The action group from the command line; null when not supplied.</summary>
        public DateTime? ActionGroup { get; internal set; }

        /// <summary>True when the module was started to print.</summary>
        public bool Print { get; internal set; }

        /// <summary>The launch data the server returned when the module connected.</summary>
        public object LaunchData { get; internal set; }

        /// <summary>The action named on the command line, or null.</summary>
        public Action Action { get; internal set; }

        /// <summary>The unbound action named on the command line, or null.</summary>
        public UnboundAction UnboundAction { get; internal set; }
    }
}
