/*
 * Reports whether the process runs as the local system account, reading the current Windows
 * identity and disposing it before returning the result.
 */
using System.Security.Principal;

namespace SequoiaClientHost
{
    internal class ElevationState
    {
        public bool IsSystemUser { get; set; }
    }

    internal static class ElevationHelper
    {
        public static ElevationState ElevationState()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new ElevationState { IsSystemUser = identity.IsSystem };
            }
        }
    }
}
