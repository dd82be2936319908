using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using R1Sdk.Measurements;
using R1Sdk.Settings;

namespace R1Sdk.Files
{
    /// <summary>
    /// Reads the meter's description files, all text in FileManager.TextEncoding:
    /// <list type="bullet">
    /// <item>info/meastypes.json: an array of {"key", "name"}; a value report's measurement type is
    /// an index into it.</item>
    /// <item>info/units.json: an array of unit texts; a value report's unit code is an index into
    /// it.</item>
    /// <item>settings/user.json: an array of {"id", "key", "name", "type"} with type a SettingType
    /// name; a Range adds "min", "max", "step" and "unit", an Enumeration adds "entries", an array
    /// of {"value", "key", "name"} where value is the number the device stores.</item>
    /// <item>info/feedback-files.txt: one file path per line.</item>
    /// </list>
    /// </summary>
    internal class FileParser
    {
        public List<MeasurementTypeInfo> ReadMeasurementTypes(byte[] data)
        {
            return Parse(data).Select(it => new MeasurementTypeInfo((string)it["key"], (string)it["name"])).ToList();
        }

        public List<string> ReadUnitStrings(byte[] data)
        {
            return Parse(data).Select(it => (string)it).ToList();
        }

        public IEnumerable<string> GetFeedbackFileNames(byte[] data)
        {
            return FileManager.TextEncoding.GetString(data)
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(it => it.Trim())
                .ToList();
        }

        public List<Setting> ReadSettings(byte[] data)
        {
            var settings = new List<Setting>();
            foreach (var item in Parse(data))
            {
                var id = (ushort)item["id"];
                var key = (string)item["key"];
                var name = (string)item["name"];
                switch ((SettingType)Enum.Parse(typeof(SettingType), (string)item["type"]))
                {
                    case SettingType.Boolean:
                        settings.Add(new BoolSetting(id, key, name));
                        break;
                    case SettingType.Range:
                        settings.Add(new RangeSetting(id, key, name, (float)item["min"], (float)item["max"], (float)item["step"], (string)item["unit"]));
                        break;
                    case SettingType.Enumeration:
                        var entries = item["entries"].Select(it => new EnumData { Number = (float)it["value"], Key = (string)it["key"], Name = (string)it["name"] }).ToList();
                        settings.Add(new EnumSetting(id, key, name, entries));
                        break;
                }
            }

            return settings;
        }

        private static JArray Parse(byte[] data)
        {
            return JArray.Parse(FileManager.TextEncoding.GetString(data));
        }
    }
}
