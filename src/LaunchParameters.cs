/*
 * Command-line helpers: a case-insensitive whole-argument match, so -AutoRun matches -autorun, and
 * a space-joined copy of all arguments.
 */
using System;
using System.Linq;

namespace SequoiaClientHost
{
    internal static class LaunchParameters
    {
        public static bool Exist(string[] args, string name)
        {
            return args.Any(arg => string.Equals(arg, name, StringComparison.OrdinalIgnoreCase));
        }

        public static string CombineArgs(string[] args)
        {
            return string.Join(" ", args);
        }
    }
}
