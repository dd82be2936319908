/*
 * Builds the list of columns the custom export can offer. CustomExportItem pairs a column key with
 * its display label. The helpers assemble items from a session's measurement values, panel
 * layouts, parameters and previously chosen keys, plus a fixed set of built-in columns. Built-in
 * columns use keys made by joining a shared prefix with a name, and IsStatic recognizes them by
 * that prefix, so the dynamic builder can drop them from selected keys. Every builder step checks
 * for an existing key before adding, so each key appears once and the first source to supply it
 * decides its label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldanor.View.Domain.Session;
using Seldanor.View.Language;

namespace Seldanor.View.Domain.ExcelConnection
{
    /// <summary>
    /// Defines an item that can be exported by the CustomExport feature
    /// </summary>
    public class CustomExportItem : ICloneable
    {
        /// <summary>
        /// Key and Label are set only here and have no setters, so an item never changes after
        /// construction; editing works on the copy made by Clone.
        /// </summary>
        public CustomExportItem(string key, string label)
        {
            Key = key;
            Label = label;
        }
        public string Label { get; }
        public string Key { get; }

        /// <summary>
        /// Compare this item to another to allow sorting.
        /// Sorted by label.
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <returns></returns>
        public int SortCompareTo(object obj)
        {
            // Ordinal comparison orders by character code, so "B" (66) sorts before "a" (97), and
            // a null label sorts before any other. Passing an object that is not a
            // CustomExportItem fails the cast with InvalidCastException.
            return string.CompareOrdinal(Label, ((CustomExportItem)obj).Label);
        }

        /// <summary>
        /// Clone this item to allow editing.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The copy gets the same key and label strings, which cannot be changed through either
            // item.
            return new CustomExportItem(Key, Label);
        }
    }

    public static class CustomExportItemHelpers
    {
        /// <summary>
        /// The result is built in four passes, each appending only keys not already present:
        /// distinct scaled-value keys from the session's measurements, then expanded keys of its
        /// panel layouts, then the parameter dictionary, then the selected keys. Earlier passes
        /// win, so a measurement's own label beats a parameter label for the same key. Each
        /// duplicate check scans the growing list, so the cost grows with the square of the item
        /// count.
        /// </summary>
        public static List<CustomExportItem> CreateCustomExportDynamicItems(
            Dictionary<string, string> parameterKeyValues,
            Session.Session session, List<string> selectedKeys, List<string> selectedValues)
        {

            // A list holding only empty strings is treated as no list, so selected keys fall back
            // to their own key as label. An empty list also passes All and becomes null.
            if(selectedValues != null && selectedValues.All(string.IsNullOrEmpty))
                selectedValues = null;

            // GroupBy keeps keys in order of first appearance, and First picks the label of the
            // earliest measurement holding that key. With no session the chain yields null, which
            // is replaced by an empty list below.
            List<CustomExportItem> customExportItems =
                session?.Measurements.SelectMany(it => it.ScaledValues)
                    .GroupBy(it => it.Key)
                    .Select(it => it.First()).Select(it => new CustomExportItem(it.Key, it.Label)).ToList();
            if (customExportItems == null)
            {
                customExportItems = new List<CustomExportItem>();
            }

            var result = customExportItems;

            if (session != null)
                foreach (var panelLayout in session.PanelLayouts)
                {
                    foreach (var expandedKey in panelLayout.ExpandedKeys)
                    {
                        // If not already added.
                        if (!result.Any(x => x.Key == expandedKey))
                        {
                            // The label comes from the parameter dictionary when it has the key;
                            // otherwise the key itself is used as its label.
                            result.Add(new CustomExportItem(expandedKey, parameterKeyValues != null && parameterKeyValues.ContainsKey(expandedKey) ? parameterKeyValues[expandedKey] : expandedKey));
                        }
                    }
                }

            if (parameterKeyValues != null)
                foreach (var parameterKeyValue in parameterKeyValues)
                {
                    // Included to ensure we don't add the same parameter twice
                    if (result.All(p => p.Key != parameterKeyValue.Key))
                        result.Add(new CustomExportItem(parameterKeyValue.Key, parameterKeyValue.Value));
                }

            if (selectedKeys != null)
            {
                // The counter advances for every selected key, including skipped blank and
                // built-in ones, so it stays the index of the matching entry in selectedValues.
                // Example: keys ["", "k"] with values ["x", "Kay"] give "k" index 1 and label
                // "Kay".
                var i = -1;
                foreach (var selectedKey in selectedKeys)
                {
                    i++;
                    if (string.IsNullOrWhiteSpace(selectedKey) || IsStatic(selectedKey))
                        continue;
                    if (result.All(p => p.Key != selectedKey))
                    {
                        // When selectedValues is null or shorter than the key list, the key itself
                        // becomes the label.
                        var value = selectedValues?.Count > i ? selectedValues[i] : selectedKey;
                        result.Add(new CustomExportItem(selectedKey, value));
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Prefix shared by every built-in column key; IsStatic relies on all such keys starting
        /// with it.
        /// </summary>
        private static string myGenericStaticKey = "7010CF70-9C02-41A9-8E65-1BF40FC37BA5";


        /// <summary>
        /// Each property builds a new string on every call from the prefix, an underscore and the
        /// name, so compare these keys by value, not by reference.
        /// </summary>
        public static string EmptyColumnKey {get { return CreateSaticKey("EmptyColumn");;} }
        public static string SensorKey { get { return CreateSaticKey("Sensor"); } }
        public static string SettingsKey { get { return CreateSaticKey("Settings"); } }
        public static string CommentsKey { get { return CreateSaticKey("Comments"); } }
        public static string SerialnumberBaseUnitKey { get { return CreateSaticKey("SerialnumberBaseUnit"); } }
        public static string SerialnumberSensorKey { get { return CreateSaticKey("SerialnumberSensor"); } }
        public static string MeasurmentNumberKey { get { return CreateSaticKey("MeasurementNumber"); } }
        public static string MeasurementDateKey { get { return CreateSaticKey("MeasurementDate"); } }
        public static string MeasurementTimeKey { get { return CreateSaticKey("MeasurementTime"); } }
        public static string CalibrationDateKey { get { return CreateSaticKey("CalibrationDate"); } }
        
        /// <summary>
        /// Returns a fresh list of ten built-in columns in a fixed order, with labels taken from
        /// the localized Strings resources at call time.
        /// </summary>
        public static List<CustomExportItem> CreateCustomExportStaticItems()
        {
            var customExportItems = new List<CustomExportItem>();
            customExportItems.Add(new CustomExportItem(EmptyColumnKey, Strings.CustomExportFormatEmptyColumn));
            customExportItems.Add(new CustomExportItem(SensorKey, Strings.SensorType));
            customExportItems.Add(new CustomExportItem(SettingsKey, Strings.Settings_WindowTitle));
            customExportItems.Add(new CustomExportItem(CommentsKey, Strings.ExposuresGrid_Comment));
            customExportItems.Add(new CustomExportItem(SerialnumberBaseUnitKey, Strings.CustomExportFormatSerialnumberBaseUnit));
            customExportItems.Add(new CustomExportItem(SerialnumberSensorKey, Strings.CustomExportFormatSerialnumberSensor));
            customExportItems.Add(new CustomExportItem(MeasurmentNumberKey, Strings.CustomExportFormatMeasurementNumber));
            customExportItems.Add(new CustomExportItem(MeasurementDateKey, Strings.CustomExportFormatMeasurementDate));
            customExportItems.Add(new CustomExportItem(MeasurementTimeKey, Strings.CustomExportFormatMeasurementTime));
            customExportItems.Add(new CustomExportItem(CalibrationDateKey, Strings.CustomExportFormatCalibrationDate));
            return customExportItems;
        }

        private static string CreateSaticKey(string key)
        {
            return myGenericStaticKey + "_" + key;
        }
        public static bool IsStatic(CustomExportItem customExportItem)
        {
            // Only the start of the key is checked, so any key beginning with the prefix counts as
            // built-in, whatever follows. A null key throws.
            return customExportItem.Key.StartsWith(myGenericStaticKey);
        }
        public static bool IsStatic(string key)
        {
            return key.StartsWith(myGenericStaticKey);
        }
    }
}
