/*
 * Reads device descriptions out of a Metadata tree whose child nodes are devices, each with its
 * own child nodes keyed by property name. BaseUnit picks the child keyed "BaseUnit" ignoring case,
 * Sensors takes every other child, and GetSensorDeviceInfo picks a child by exact key. All three
 * turn a node into a DeviceInfo through CreateDeviceInfo. A null Metadata argument yields null
 * rather than an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldanor.View.Domain.Session {
    /// <summary>
    /// Pressure and Temperature keep whole Metadata nodes, while the other properties hold text.
    /// </summary>
    public class DeviceInfo {
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public string Firmware { get; set; }
        public string Software { get; set; }
        public Metadata Pressure { get; set; }
        public Metadata Temperature { get; set; }
        public string CalibrationDate { get; set; }
    }

    public class X2MetaDataParser {
        private const string x2SerialNumber = "SerialNumber";
        private const string x2FwVersion = "FWVersion";
        private const string x2App = "App";
       
        public const string X2PressureKey = "Pressure";
        public const string X2TemperatureKey = "Temperature";
        public const string X2NotesKey = "Notes";
        public const string X2CalibrationDate = "Calibration";

        public static DeviceInfo BaseUnit(Metadata metadata) {
            if (metadata == null) {
                return null;
            }
            var node = metadata.Data.FirstOrDefault(m => m.Key != null && m.Key.ToLower() == "BaseUnit".ToLower());
            if (node != null) {
                return CreateDeviceInfo(node);
            }
            
            return null;
        }

        public static List<DeviceInfo> Sensors(Metadata metadata) {
            if (metadata == null) {
                return null;
            }
            // Children with a null key count as sensors, since IsBaseUnitKey returns false for
            // them.
            return metadata.Data.Where(item => !IsBaseUnitKey(item.Key)).Select(CreateDeviceInfo).ToList();
        }
        
        private static bool IsBaseUnitKey(string key) {
            if (key == null) {
                return false;
            }
            return key.Equals("BaseUnit", StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Property keys are compared case-sensitively and the first matching child wins, so a
        /// property with no matching child stays null. For a device named "Probe A" whose
        /// Calibration text is "v2", CalibrationDate becomes "Probe A v2".
        /// </summary>
        private static  DeviceInfo CreateDeviceInfo(Metadata deviceNode) {
            var info = new DeviceInfo {
                Name = deviceNode.Name
            };
            var serialNumberNode = deviceNode.Data.FirstOrDefault(m => m.Key == x2SerialNumber);
            if (serialNumberNode != null) {
                info.SerialNumber = serialNumberNode.Text;
            }

            var fwVersion = deviceNode.Data.FirstOrDefault(m => m.Key == x2FwVersion);
            if (fwVersion != null) {
                info.Firmware = fwVersion.Text;
            }

            var app = deviceNode.Data.FirstOrDefault(m => m.Key == x2App);
            if (app != null) {
                info.Software = app.Text;
            }

            var calibrationDate = deviceNode.Data.FirstOrDefault(m => m.Key == X2CalibrationDate);
            if (calibrationDate != null) {
                info.CalibrationDate = $"{info.Name} {calibrationDate.Text}";
            }
            
            info.Pressure = deviceNode.Data.FirstOrDefault(m => m.Key == X2PressureKey);
            info.Temperature = deviceNode.Data.FirstOrDefault(m => m.Key == X2TemperatureKey);
            
            return info;
        }

        public static DeviceInfo GetSensorDeviceInfo(string deviceKey, Metadata metadata) {
            if (deviceKey == null) {
                return null;
            }

            if (metadata != null) {
                // Unlike BaseUnit, the key match here is case-sensitive, and a key of "BaseUnit"
                // is not excluded. The query is lazy, so only the first matching child is
                // converted.
                var node = metadata.Data.Where(item => item.Key == deviceKey).Select(CreateDeviceInfo);
                return node.FirstOrDefault();
            }

            return null;
        }
    }
}
