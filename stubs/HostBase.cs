// Stand-in for the host program (its role manager and main window), which this library does not
// rebuild. The user holds no role unless a test's own call adds one to Roles: no setting, start or
// example gives a role ("Depot" lifts the entitlement counts).
using System;
using System.Collections.Generic;

namespace CMT.Base
{
    public static class TetraCPSRolesManagerSingleton
    {
        /// <summary>
        /// The signed-in user's roles; empty unless a test fills it.
        /// </summary>
        public static readonly HashSet<string> Roles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static bool IsInRole(string role)
        {
            return Roles.Contains(role);
        }
    }

    public static class WorkbenchSingleton
    {
        /// <summary>
        /// False until the host's main window sets it.
        /// </summary>
        public static bool IsWorkbenchInitialized { get; set; }
    }
}
