/*
 * Runs a WQL query and flattens every result object into "Name: value" strings for a fixed list of
 * network adapter properties. CheckCapability uses only the count of these strings, to tell
 * whether any adapter matched.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace HidLib.Bth
{
    internal static class WmiReader
    {
        // The list below is a subset(manually selected) which are deemed of interest for purpose of dongle detection.
        private static readonly List<string> attributes = new List<string>
        {
            "AdapterType", "AdapterTypeID", "AutoSense", "Availability", "Caption", "ConfigManagerErrorCode",
            "ConfigManagerUserConfig", "CreationClassName", "Description", "DeviceID",
            "ErrorCleared", "ErrorDescription", "GUID", "Index", "InstallDate", "Installed",
            "InterfaceIndex", "LastErrorCode", "MACAddress", "Manufacturer", "MaxNumberControlled", "MaxSpeed", "Name",
            "NetConnectionID", "NetConnectionStatus", "NetEnabled",
            "NetworkAddresses[]", "PermanentAddress", "PhysicalAdapter", "PNPDeviceID",
            "PowerManagementCapabilities[]", "PowerManagementSupported", "ProductName", "ServiceName", "Speed", "Status",
            "StatusInfo", "SystemCreationClassName", "SystemName",
            "TimeOfLastReset"
        };


        public static IList<string> GetProperties(string query)
        {
            var conn = new WmiConnection();
            var objectQuery = new SelectQuery(query);
            var searcher = new ManagementObjectSearcher(conn.Scope, objectQuery);
            // The collection from Get is enumerated and disposed in the overload below.
            var mngmtObjects = searcher.Get();
            searcher.Dispose();
            return GetProperties(mngmtObjects);
        }

        private static IList<string> GetProperties(ManagementObjectCollection mngmtObjects)
        {
            var list = new List<string>();

            try
            {
                // Example: a Name of "X" gives "Name: X", and a null value gives "Name: " with
                // nothing after it. A property the object lacks throws and is skipped. A
                // ManagementException during enumeration ends the loop and keeps the entries
                // gathered so far.
                foreach (ManagementObject obj in mngmtObjects)
                    foreach (var p in attributes)
                        try
                        {
                            list.Add(p + ": " + obj[p]);
                        }
                        catch (SystemException)
                        {
                        }
            }
            catch (ManagementException)
            {
            }
            // Disposes the result collection once every entry has been read or skipped.
            mngmtObjects.Dispose();
            return list;
        }
    }
}
