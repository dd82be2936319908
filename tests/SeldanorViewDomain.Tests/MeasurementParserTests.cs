/*
 * Checks the conversion of instrument SDK measurements into the viewer's domain measurement. The
 * X2 case starts from item and metadata XML and checks how scaled values, errors, waveforms, the
 * comment and the settings are mapped. The R1 case passes an SDK Measurement, a mocked IDevice and
 * ProductionInfo to R1MeasurementParser. It checks the renamed keys and labels, the range error,
 * the waveform and the base unit metadata with its calibration factor.
 */
using System;
using System.Linq;
using Moq;
using R1Sdk.Device;
using R1Sdk.Models;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Session;
using Seldanor.View.Language;
using Xunit;
using R1MeasurementType = R1Sdk.Models.MeasurementType;
using R1Value = R1Sdk.Models.MeasurementValue;

namespace SeldanorViewDomain.Tests
{
    public class MeasurementParserTests
    {
        [Fact]
        public void X2SdkMeasurementWithWaveformBecomesDomainMeasurement()
        {
            // The item XML carries the scaled value, an empty unscaled value, a waveform and an
            // item error; the last XML string carries the metadata and a measurement-level error.
            var measurement = SpreadsheetExportTests.X2("Rf", "X2 R/F",
                "<Item key='DoseRate' name='Dose rate'><ScaledValue unit='mGy/s'><Value digits='3'>1.25</Value></ScaledValue><UnscaledValue unit='Gy/s'/>"
                + "<Waveform sampleRate='1000' timeOrigin='0.5' unit='Gy/s'><TimeInfo startOffset='0.002' stopOffset='0' resolution='0.001' digits='3'/><Samples>PwAAAD/AAABAIAAA</Samples></Waveform>"
                + "<Error name='Over range'>too high</Error></Item>",
                "<Metadata key='' name='' text=''><Metadata key='BaseUnit' name='X2' text=''/><Metadata key='Notes' name='Notes' text='check tube'/></Metadata><Error name='Aborted'>by user</Error>");

            Assert.Equal(Seldanor.View.Domain.Session.MeasurementType.Completed, measurement.Type);
            Assert.Equal(7, measurement.Number);
            Assert.Equal(("Rf", "X2 R/F", "s1"), (measurement.DetectorKey, measurement.DetectorName, measurement.MeasurementContext.SessionId));
            var scaled = measurement.ScaledValues.Single();
            Assert.Equal(("Dose rate", "DoseRate", "mGy/s", 1.25m, 3), (scaled.Label, scaled.Key, scaled.Unit, scaled.Value, scaled.Digits.Value));
            // The empty UnscaledValue element gives a null value, and the item's error is attached
            // to it.
            Assert.Null(measurement.UnscaledValues.Single().Value);
            Assert.Equal(("Over range", "too high"), (measurement.UnscaledValues.Single().Error.Key, measurement.UnscaledValues.Single().Error.Value));
            // The measurement error comes first, then each item error prefixed with the item's
            // name, one per line.
            Assert.Equal("Aborted: by user" + Environment.NewLine + "Dose rate: too high", measurement.DisplayError);
            var waveform = measurement.Waveforms.Single();
            // The three decoded samples give one X position each.
            Assert.Equal(new[] { -2f, -1f, 0f }, waveform.XSamples);
            Assert.Equal(new[] { 0.5f, 1.5f, 2.5f }, waveform.YSamples);
            Assert.Equal((3, 0.5f, 0.002f), (waveform.Digits, waveform.TimeOrigin, waveform.TimeInfo.StartOffset));
            Assert.Equal("check tube", measurement.Comment);
            // The outer Metadata element with empty key is only a container; Notes becomes the
            // comment, so only BaseUnit remains.
            Assert.Equal("BaseUnit", measurement.Metadata.Data.Single().Key);
            Assert.Equal("kV", measurement.Settings.Single().Key);
        }

        [Fact]
        public void R1SdkMeasurementBecomesR1Measurement()
        {
            // Only Name, SerialNumber and FirmwareInfo are set up on the mock.
            var device = new Mock<IDevice>();
            device.SetupGet(x => x.Name).Returns("R1");
            device.SetupGet(x => x.SerialNumber).Returns(4521u);
            device.SetupGet(x => x.FirmwareInfo).Returns(new FirmwareInfo(1, 0, 1, 2, 3, "R1 fw"));
            var items = new[]
            {
                new MeasurementItem("Dose rate", "H_STAR_10_DOSE_RATE", new R1Value("1.50", "uSv/h"), new R1Value(">9.99", "uSv/h"), new[] { 1f, 2f }),
                new MeasurementItem("Dose", "H_STAR_10_DOSE", new R1Value("0", "uSv"), new R1Value("0", "uSv")),
            };
            var sdkMeasurement = new Measurement("m9", R1MeasurementType.Standard, new DateTime(2024, 3, 7, 10, 0, 0), 0, "s9", new DateTime(2024, 3, 7, 9, 0, 0),
                items, 21f, LidType.AmbientDoseEquivalent, 12, 30, 2f, true, 95, 105, new DateTime(2024, 1, 2));

            var measurement = R1MeasurementParser.ParseR1MeasurementReport(sdkMeasurement, device.Object, new ProductionInfo(0x80, 0, 0, 0, 0, 0, 0, 0, 0));

            Assert.Equal(Seldanor.View.Domain.Session.MeasurementType.Completed, measurement.Type);
            Assert.Equal(InstrumentType.R1, InstrumentTypeHandler.GetInstrumentTypeFromDetectorKey(measurement.DetectorKey));
            // 12, 30 and 2f are the number, duration and waveform sample passed to the Measurement
            // constructor.
            Assert.Equal((12, 30u, 2f), (measurement.Number, measurement.Duration, measurement.WaveFormSample));
            // The SDK keys H_STAR_10_DOSE_RATE and H_STAR_10_DOSE become R1DoseRate and R1Dose.
            Assert.Equal(new[] { "R1DoseRate", "R1Dose" }, measurement.ScaledValues.Select(x => x.Key));
            Assert.Equal(new[] { "Rate", "Accumulated" }, measurement.UnscaledValues.Select(x => x.Label));
            // The text "1.50" is expected to give 1.50m with 3 digits.
            Assert.Equal((1.50m, 3), (measurement.ScaledValues[0].Value, measurement.ScaledValues[0].Digits.Value));
            // ">9.99" is not a plain number, so it becomes a range error whose text is the value
            // and the unit.
            Assert.Equal((Strings.MeasurementItem_RangeError_Header, ">9.99 uSv/h"), (measurement.UnscaledValues[0].Error.Key, measurement.UnscaledValues[0].Error.Value));
            var waveform = measurement.Waveforms.Single();
            Assert.Equal("R1DoseRate", waveform.Key);
            Assert.Equal(new[] { 1f, 2f }, waveform.XSamples);
            // The same two samples are expected on both axes.
            Assert.Equal(new[] { 1f, 2f }, waveform.YSamples);
            var baseUnit = measurement.Metadata.Data.Single();
            Assert.Equal("4521", baseUnit.Data.Single(x => x.Key == "SerialNumber").Text);
            // The 95 passed to the Measurement constructor is read back as 0.95, divided by 100.
            Assert.Equal(0.95m, R1MeasurementParser.GetCalibrationFactorValue(baseUnit.Data, R1MeasurementParser.KeyGmCfPercent));
        }
    }
}
