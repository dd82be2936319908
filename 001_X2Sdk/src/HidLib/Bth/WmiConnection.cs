/*
 * Opens a WMI management scope on root\CIMV2 of the local machine, with impersonation and
 * privileges enabled, for WmiReader's queries. A failed connect is only written to the console,
 * and the scope is returned anyway.
 */
using System;
using System.Management;

namespace HidLib.Bth
{
    internal class WmiConnection
    {
        private readonly ManagementScope scope;
        private readonly ConnectionOptions options;

        public ManagementScope Scope => scope;

        public ConnectionOptions Options => options;

        public WmiConnection()
        {
            options = GetDefaultOptions();
            // Builds the path \\<machine name>\root\CIMV2 from the local machine name.
            var newScope = new ManagementScope
            {
                Path = new ManagementPath("\\\\" + Environment.MachineName + "\\root\\CIMV2"),
                Options = options
            };

            scope = Connect(newScope);
        }

        private static ConnectionOptions GetDefaultOptions()
        {
            return new ConnectionOptions
            {
                Impersonation = ImpersonationLevel.Impersonate,
                Authentication = AuthenticationLevel.Default,
                EnablePrivileges = true
            };
        }

        private static ManagementScope Connect(ManagementScope scope)
        {
            try
            {
                scope.Connect();
            }
            catch (ManagementException mgmt)
            {
                // Only a ManagementException is caught here; any other exception reaches the
                // caller.
                Console.WriteLine("An Error Occurred while connecting to management scope: " + mgmt.Message);
            }

            return scope;
        }
    }
}
