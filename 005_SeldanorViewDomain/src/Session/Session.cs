using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Seldanor.View.Domain.Session
{
    /// <summary>
    /// The measurements, panel layouts and detector icons of one session. Measurements read from a
    /// file wait in ReadMeasurements until the session controller takes them over.
    /// </summary>
    public class Session
    {
        public Session()
        {
            Measurements = new ObservableCollection<IMeasurement>();
            ReadMeasurements = new List<IMeasurement>();
            PanelLayouts = new ObservableCollection<PanelLayout>();
            DetectorIcons = new Dictionary<string, Detector>();
        }

        /// <summary>
        /// The version of the file the session was read from.
        /// </summary>
        public int PreviousFileVersion { get; set; }

        public ObservableCollection<IMeasurement> Measurements { get; set; }

        public List<IMeasurement> ReadMeasurements { get; }

        public ObservableCollection<PanelLayout> PanelLayouts { get; }

        /// <summary>
        /// Detector icons by detector key.
        /// </summary>
        public Dictionary<string, Detector> DetectorIcons { get; }

        public bool IsLoading { get; set; }

        public string LastConnectedInstrumentSerialNumber { get; set; }

        /// <summary>
        /// An icon with a key already present replaces the stored one.
        /// </summary>
        public void AddDetectorIcon(Detector detector)
        {
            DetectorIcons[detector.Key] = detector;
        }

        public bool HasDetectorIcon(string detectorKey)
        {
            return DetectorIcons.ContainsKey(detectorKey);
        }

        public bool HasPanelLayout(string detectorKey)
        {
            return PanelLayouts.Any(it => it.DetectorKey == detectorKey);
        }

        /// <summary>
        /// Null when the session holds no icon for the key.
        /// </summary>
        public Image GetDetectorImage(string detectorKey)
        {
            if (!HasDetectorIcon(detectorKey))
            {
                return null;
            }
            return Image.FromStream(new MemoryStream(DetectorIcons[detectorKey].Icon));
        }

        /// <summary>
        /// Null when the session holds no icon for the key.
        /// </summary>
        public BitmapImage GetDetectorBitMapImage(string detectorKey)
        {
            if (!HasDetectorIcon(detectorKey))
            {
                return null;
            }
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = new MemoryStream(DetectorIcons[detectorKey].Icon);
            bitmapImage.EndInit();
            bitmapImage.Freeze();
            return bitmapImage;
        }

        /// <summary>
        /// The collections are emptied, not replaced, so subscribers to Measurements keep
        /// receiving changes.
        /// </summary>
        public void Clear()
        {
            Measurements.Clear();
            ReadMeasurements.Clear();
            PanelLayouts.Clear();
            DetectorIcons.Clear();
        }

        /// <summary>
        /// A measurement still in progress is followed by its own updates, so a trailing
        /// Progressed measurement is replaced; otherwise the measurement is appended.
        /// </summary>
        public void AddMeasurement(IMeasurement measurement)
        {
            var lastIndex = Measurements.Count - 1;
            if (lastIndex >= 0 && Measurements[lastIndex].Type == MeasurementType.Progressed)
            {
                Measurements[lastIndex] = measurement;
                return;
            }
            Measurements.Add(measurement);
        }

        public void RemoveMeasurements(List<IMeasurement> measurements)
        {
            foreach (var measurement in measurements)
            {
                Measurements.Remove(measurement);
            }
        }

        /// <summary>
        /// Drops the waveform samples of all measurements to free their memory.
        /// </summary>
        public void RemoveWaveFormData()
        {
            foreach (var measurement in Measurements)
            {
                measurement.Waveforms?.Clear();
            }
        }
    }
}
