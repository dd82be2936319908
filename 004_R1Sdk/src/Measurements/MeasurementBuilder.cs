/*
 * Builds live measurements from R1Commands' two report events, which the constructor subscribes
 * to. Each MeasurementReport starts a new collection, and value reports with its MeasurementId
 * pile up until ValueCount is reached; then the Measurement is built and raised through
 * MeasurementReceived. report and values are the only state shared between the handlers, and both
 * are reset after each completed measurement. The static Build is also called for history records,
 * so live and stored measurements get the same ids and item order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R1Sdk.Commands;
using R1Sdk.Device;
using R1Sdk.Helpers;
using R1Sdk.Models;

namespace R1Sdk.Measurements
{
    /// <summary>
    /// Joins a MeasurementReport and the ValueCount value reports that follow it with the same
    /// MeasurementId into one Measurement. Value reports for another measurement are dropped, and a
    /// new MeasurementReport drops an unfinished one.
    /// </summary>
    internal class MeasurementBuilder
    {
        private readonly MeasurementInfo measurementInfo;
        private readonly IDevice device;

        /// <summary>
        /// Null between measurements; while it is null, every value report is dropped.
        /// </summary>
        private MeasurementReportParameters report;
        private readonly List<MeasurementValueReportParameters> values = new List<MeasurementValueReportParameters>();

        public event EventHandler<Measurement> MeasurementReceived;

        public MeasurementBuilder(R1Commands commands, MeasurementInfo measurementInfo, IDevice device)
        {
            this.measurementInfo = measurementInfo;
            this.device = device;
            commands.MeasurementReportReceived += CommandsMeasurementReportReceived;
            commands.MeasurementValueReportReceived += CommandsMeasurementValueReportReceived;
        }

        private void CommandsMeasurementReportReceived(object sender, MeasurementReportParameters e)
        {
            report = e;
            values.Clear();
            // A report with ValueCount 0 completes right here, because no value report will follow
            // it; for example, 0 < 0 is false, so the measurement is built at once.
            CompleteIfAllValuesReceived();
        }

        private void CommandsMeasurementValueReportReceived(object sender, MeasurementValueReportParameters e)
        {
            // Without a report there is no count to reach, and a value for another MeasurementId
            // belongs to a measurement that is no longer collected.
            if (report == null || e.MeasurementId != report.MeasurementId)
            {
                return;
            }

            values.Add(e);
            CompleteIfAllValuesReceived();
        }

        private void CompleteIfAllValuesReceived()
        {
            // Example: with ValueCount 3, the first two values return here and the third makes
            // Count 3, which completes the measurement.
            if (values.Count < report.ValueCount)
            {
                return;
            }

            // A stored measurement ends a measuring period; the others are progress updates.
            var type = report.StoreReason == MeasurementStoreReason.NotStored ? MeasurementType.Full : MeasurementType.Standard;
            var measurement = Build(report, values, measurementInfo, device.SerialNumber.ToString(), type);
            // Build has already copied the items with ToList, so clearing values does not change
            // the measurement it returned. Resetting before the event is raised means stray value
            // reports are dropped until the next MeasurementReport.
            report = null;
            values.Clear();
            MeasurementReceived?.Invoke(this, measurement);
        }

        /// <summary>
        /// Items come in value report Index order. Ids are UniqueIdHelper ids of the measurement
        /// and session numbers with the session start time.
        /// </summary>
        internal static Measurement Build(MeasurementReportParameters report, IEnumerable<MeasurementValueReportParameters> values,
            MeasurementInfo info, string serialNumber, MeasurementType type)
        {
            // Both ids below use this one start time, so a measurement and its session share the
            // time part. Example: measurement 17 and session 3 give "serial-T-17" and
            // "serial-T-3".
            var sessionStartTime = DateTimeHelper.UInt32ToDateTime(report.SessionStartTime);
            var items = values.OrderBy(it => it.Index).Select(it =>
            {
                // MeasType and the unit codes are list indexes in MeasurementInfo, so a code past
                // the end of a list throws.
                var measurementType = info.GetMeasurementType(it.MeasType);
                return new MeasurementItem(measurementType.Name, measurementType.Key,
                    new MeasurementValue(it.ScaledValue, info.GetUnit(it.ScaledUnit)),
                    new MeasurementValue(it.UnscaledValue, info.GetUnit(it.UnscaledUnit)));
            }).ToList();

            // A CfAdjTime of 0 means no adjustment time and becomes null.
            return new Measurement(
                UniqueIdHelper.CreateId(report.MeasurementId, serialNumber, sessionStartTime),
                type,
                DateTimeHelper.UInt32ToLocalDateTime(report.Time),
                report.Error,
                UniqueIdHelper.CreateId(report.SessionId, serialNumber, sessionStartTime),
                sessionStartTime.ToLocalTime(),
                items,
                report.NtcTemperature,
                report.LidType,
                report.DisplayedIndex,
                report.Duration,
                report.WaveFormSample,
                report.CfEnabled,
                report.GmCfPercent,
                report.SsCfPercent,
                report.CfAdjTime == 0 ? (DateTime?)null : DateTimeHelper.UInt32ToLocalDateTime(report.CfAdjTime));
        }
    }
}
