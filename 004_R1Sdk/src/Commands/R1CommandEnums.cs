/*
 * Firmware test subcommand codes and measurement error states, as plain enums. Each member has an
 * explicit value, so adding or reordering members does not shift existing ones, and the gaps
 * between values are simply undefined.
 */
namespace R1Sdk.Commands
{
    enum SimpleFirmwareTest
    {
        ResetStatistics       = 2,
        CauseWatchdogReset    = 4,
        TestCurrentTime       = 5,
        ResetDynamicOffset    = 6,
        ResetEventLog         = 8
    }

    enum AdvancedFirmwareTest
    {
        SetMeasurementError = 0,
        TestAlarmSound = 1,
        TestMeasurementValues = 3
    }

    enum MeasurementError
    {
        NoError = 0,
        BadCalibration = 2,
        BadHighVoltage = 3,
        BrokenGmNoCounts = 4,
        BrokenGmSaturation = 6,
        CommError = 7,
        MissingSamples = 8,
        DiodesSaturated = 9,
        GmSaturated = 10,
        TemperatureHigh = 11,
        TemperatureLow = 12
    }
}
