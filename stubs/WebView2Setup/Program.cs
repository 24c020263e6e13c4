// Stand-in for Microsoft's WebView2 runtime installer: WebView2 does not run here, so it installs nothing
// and only records the runtime as installed for the current user, where GalsaRio looks for it.
using Microsoft.Win32;
using System;

namespace WebView2Setup
{
    internal static class Program
    {
        private static void Main()
        {
            using (RegistryKey currentUser32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            using (RegistryKey clientKey = currentUser32.CreateSubKey(@"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
            {
                clientKey.SetValue("pv", "102.0.1245.41");
            }
            Console.WriteLine("WebView2 runtime 102.0.1245.41 recorded as installed.");
        }
    }
}
