/*
 * Extends Sensor for the survey sensor with a survey mode (a trigger mode plus an Idle or
 * Measuring state) and a survey scale, both kept in step with the base unit. The mode is read once
 * at construction and replaced by pushes through SetSurveyModeFromBaseUnit. Start, stop, zero
 * adjust and zero reset change it by writing a new mode file, and the local copy changes only
 * after that write succeeds. BaseUnit routes its survey methods here and sets SurveyScale from
 * pushed scale files.
 */
using System;

using X2Sdk.Constants;
using X2Sdk.Interfaces;
using X2Sdk.Models;
using X2Sdk.Translators;

namespace X2Sdk.Devices
{
    public class SurveySensor : Sensor
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public event Action<SurveyModeChangedArgs> SurveyModeChanged;
        public event Action<SurveyScale> SurveyScaleChanged;
        /// <summary>
        /// Null until a mode is read or pushed; while it is null, every command returns false.
        /// </summary>
        private SurveyMode surveyMode;
        public SurveyMode SurveyMode => this.surveyMode;

        private SurveyScale surveyScale;
        public SurveyScale SurveyScale
        {
            get => this.surveyScale;
            // BaseUnit sets this on each pushed scale file, and SurveyScaleChanged fires on every
            // set, even when the value is the same.
            internal set
            {
                this.surveyScale = value;
                if (this.SurveyScaleChanged != null) this.SurveyScaleChanged(value);
            }
        }

        private readonly SurveyModeTranslator surveyModeTranslator = new SurveyModeTranslator();

        internal SurveySensor(ISdkConnection connection, string key, string name, SensorType type, SensorStatus status)
            : base(connection, key, name, type, status)
        {
            try
            {
                // Waits up to 2500 ms; a failure is only logged and leaves surveyMode null.
                surveyMode = surveyModeTranslator.ReadBytes(connection.ReadFile(VirtualFilesConstants.SurveyModeFileName, waitTimeoutMs: 2500));
            }
            catch (Exception ex)
            {
                log.Info("Could not fetch initial surveymode.xml from base unit (may not be supported on old base unit): " + ex.Message);
            }
        }

        internal void SetSurveyModeFromBaseUnit(SurveyMode mode)
        {
            // Replaces the local mode and raises SurveyModeChanged with IsFromBu set to true; mode
            // must not be null, because its State is logged.
            this.surveyMode = mode;
            log.Debug("ServeyMode received: " + mode.State.ToString());

            if (SurveyModeChanged != null)
            {
                SurveyModeChanged(new SurveyModeChangedArgs(this.surveyMode, true));
            }
        }
        
        internal bool StartRecording()
        {
            return this.StartOrStopRecording(false);
        }

        internal bool StopRecording()
        {
            return this.StartOrStopRecording(true); 
        }

        /// <summary>
        /// Stop is refused when Idle, start is refused when Measuring, and both are refused unless
        /// the trigger mode is Manual or ZeroAdjust. For example, from Manual and Idle, a start
        /// writes Manual/Measuring and stores it.
        /// </summary>
        private bool StartOrStopRecording(bool stopRecording)
        {
            if (this.SurveyMode == null)
                return false;
            if (this.SurveyMode.TrigMode != SurveyTrigMode.Manual &&
                this.SurveyMode.TrigMode != SurveyTrigMode.ZeroAdjust)
                return false;
            if (this.SurveyMode.State == SurveyState.Idle &&
                stopRecording)
                return false;
            if (this.SurveyMode.State == SurveyState.Measuring &&
                !stopRecording)
                return false;

            // Keeps the current trigger mode and flips only the state.
            var newMode = new SurveyMode(this.SurveyMode.TrigMode, stopRecording ? SurveyState.Idle : SurveyState.Measuring);

            try
            {
                this.connection.WriteFile(
                    VirtualFilesConstants.SurveyModeFileName,
                    this.surveyModeTranslator.WriteBytes(newMode),
                    waitTimeoutMs: 1500);
                // Reached only after the write succeeds; on failure the local mode stays unchanged
                // and an IOException wraps the error. Local changes do not raise
                // SurveyModeChanged.
                this.surveyMode = newMode;
            }
            catch (Exception ex)
            {
                throw new System.IO.IOException($"{ (stopRecording ? "StopRecording" : "StartRecording") } failed", ex);
            }

            return true;
        }

        internal bool ZeroAdjustSurvey()
        {
            return this.ZeroAdjustOrResetSurvey(false);
        }

        internal bool ZeroResetSurvey()
        {
            return this.ZeroAdjustOrResetSurvey(true);
        }

        /// <summary>
        /// Refused while Measuring. Both variants write a Measuring state with a ZeroAdjust or
        /// ZeroReset trigger.
        /// </summary>
        private bool ZeroAdjustOrResetSurvey(bool reset)
        {
            if (SurveyMode == null)
            {
                return false;
            }
            if (SurveyMode.State == SurveyState.Measuring)
            {
                return false;
            }

            var newMode = new SurveyMode(reset ? SurveyTrigMode.ZeroReset : SurveyTrigMode.ZeroAdjust, SurveyState.Measuring);

            try
            {
                this.connection.WriteFile(
                    VirtualFilesConstants.SurveyModeFileName,
                    this.surveyModeTranslator.WriteBytes(newMode),
                    waitTimeoutMs: 1500);

                // Only an adjust updates the local copy. After an adjust the mode is
                // ZeroAdjust/Measuring, so StopRecording is accepted while another zero is refused
                // until stopped. After a reset the old mode remains until the base unit pushes a
                // new one.
                if (!reset)
                {
                    this.surveyMode = newMode;
                }
            }
            catch (Exception ex)
            {
                throw new System.IO.IOException($"Writing Zero { (reset ? "Reset" : "Adjust") } message failed", ex);
            }

            return true;
        }

        /// <summary>
        /// Carries the new mode and whether it came from the base unit; SetSurveyModeFromBaseUnit
        /// creates it with isFromBu set to true.
        /// </summary>
        public class SurveyModeChangedArgs
        {
            public SurveyMode SurveyMode { get; private set; }
            public bool IsFromBu { get; private set; }

            public SurveyModeChangedArgs(SurveyMode surveyMode, bool isFromBu)
            {
                this.SurveyMode = surveyMode;
                this.IsFromBu = isFromBu;
            }
        }
    }
}
