/*
 * Public contract for one connected device, covering identity and firmware data, user settings,
 * live measurement, bar and CF preview events, and starting, stopping and storing measurements. It
 * also covers buttons, clock, screenshots, feedback files and stored history. The history members
 * form a chain: GetHistorySessionList lists sessions, ReadHistorySession opens one by id,
 * ReadHistoryMeasurement loads a measurement by id, and ReadHistoryWaveform takes an already
 * loaded Measurement. It extends IDisposable and INotifyPropertyChanged, so holders must dispose
 * it and can watch property changes.
 */
using System.Drawing;
using System.Collections.Generic;
using R1Sdk.CustomEvents;
using R1Sdk.Settings;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using R1Sdk.Files;
using R1Sdk.Models;

namespace R1Sdk.Device
{
    public interface IDevice : IDisposable, INotifyPropertyChanged
    {
        uint SerialNumber { get; }

        string Name { get; }

        string FirmwareName { get; }

        FirmwareInfo FirmwareInfo { get; }

        Identity Identity { get; }

        bool IsSelected { get; set; }

        ReadOnlyCollection<Setting> UserSettings { get; }

        Dictionary<string, string> UnitsKeyValue { get; }

        event EventHandler<Measurement> MeasurementReceived;
        event EventHandler<BarReport> BarReportReceived;
        event EventHandler<CfPreviewReport> CfPreviewReportReceived;

        Status GetStatus();

        ProductionInfo GetProductionInfo();

        void StartMeasuring();

        void StopMeasuring();

        void StoreMeasurement();

        void SaveUserSettings();

        /// <summary>
        /// Should be checked after connecting, before relying on the other commands.
        /// </summary>
        bool IsProtocolVersionOk { get; }

        Image TakeScreenshot();

        void PressButton(ButtonId id, ButtonPressType type);

        void SetDateTime(DateTime dateTime);

        DateTime GetDateTime();        

        Dictionary<string, byte[]> GetFeedbackFiles();

        HistorySessionList GetHistorySessionList();

        HistorySession ReadHistorySession(string id);
        
        Measurement ReadHistoryMeasurement(string measurementId);

        Measurement ReadHistoryWaveform(Measurement measurement);
    }
}
