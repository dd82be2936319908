/*
 * Draws a horizontal dose bar whose fill width follows Level and whose thin marker sits at Peak,
 * both as fractions of the full bar width (_totalBar). Every change to Peak, Level, Saturated,
 * IsEnabled or the control size goes through Repaint, which sets the fill brush first and then
 * places the marker and the fill. The lastPeak and lastLevel fields hold the previously seen
 * values, so small float changes do not trigger a redraw.
 */
using System.Windows;
using System.Windows.Media;

namespace Seldanor.View.GUI.Views.MeasurementView
{
    public partial class DoseBar
    {
        public static readonly DependencyProperty PeakProperty = DependencyProperty.Register(
            "Peak", typeof(float), typeof(DoseBar),
            new PropertyMetadata(0f, PeakChangedCallback));

        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register(
            "Level", typeof(float), typeof(DoseBar),
            new PropertyMetadata(0f, LevelChangedCallback));

        public static readonly DependencyProperty SaturatedProperty = DependencyProperty.Register(
            "Saturated", typeof(bool), typeof(DoseBar),
            new PropertyMetadata(false, SaturatedChangedCallback));

        /// <summary>
        /// Redraws only when Peak has moved by more than 0.00001 from lastPeak. lastPeak is updated
        /// on every call, so a series of tiny steps is measured from the latest value, not from the
        /// last drawn one.
        /// </summary>
        private static void PeakChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DoseBar obj = d as DoseBar;
            if (obj != null && System.Math.Abs(obj.lastPeak - obj.Peak) > 0.00001)
                Repaint(d as DoseBar);
            if (obj != null) obj.lastPeak = obj.Peak;
        }

        private static void LevelChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DoseBar obj = d as DoseBar;
            if (obj != null && System.Math.Abs(obj.lastLevel - obj.Level) > 0.00001)
                Repaint(d as DoseBar);
            if (obj != null) obj.lastLevel = obj.Level;
        }

        /// <summary>
        /// Saturated has no tolerance check; every change redraws.
        /// </summary>
        private static void SaturatedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Repaint(d as DoseBar);
        }

        public float Peak
        {
            get { return (float)GetValue(PeakProperty); }
            set { SetValue(PeakProperty, value); }
        }

        public float Level
        {
            get { return (float)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        public bool Saturated
        {
            get { return (bool)GetValue(SaturatedProperty); }
            set { SetValue(SaturatedProperty, value); }
        }

        /// <summary>
        /// Used when the control is disabled and within limits: a vertical grey gradient from top
        /// to bottom.
        /// </summary>
        private readonly LinearGradientBrush inactiveBrush = new LinearGradientBrush(Color.FromRgb(0xD1, 0xD3, 0xD4),
            Color.FromRgb(0x93, 0x95, 0x98), new Point(0.5, 0), new Point(0.5, 1));
        private readonly SolidColorBrush activeBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0xC8, 0x2E));
        private readonly SolidColorBrush outOfLimitBrush = new SolidColorBrush(Colors.Red);

        private float lastLevel = 0;
        private float lastPeak = 0;

        /// <summary>
        /// Before layout, _totalBar.ActualWidth is 0, so this first Repaint gives a zero-width
        /// fill; the size-change handler draws the real widths later.
        /// </summary>
        public DoseBar()
        {
            InitializeComponent();
            Repaint(this);
        }

        /// <summary>
        /// Out of limit takes precedence over the enabled state, so a disabled bar at saturation is
        /// still red.
        /// </summary>
        private void SetBarColor(bool isActive, bool isOutOfLimit)
        {
            if (isOutOfLimit)
            {
                _bar.Fill = outOfLimitBrush;
                return;
            }

            _bar.Fill = isActive ? activeBrush : inactiveBrush;
        }

        private void DoseBar_OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Repaint(this);
        }

        /// <summary>
        /// Out of limit means Saturated or an infinite Level; for example, Level = +∞ gives a red
        /// fill that PaintLevel then clamps to full width.
        /// </summary>
        private static void Repaint(DoseBar doseBar)
        {
            doseBar.SetBarColor(doseBar.IsEnabled, float.IsInfinity(doseBar.Level) || doseBar.Saturated);
            doseBar.PaintPeak();
            doseBar.PaintLevel();
        }

        /// <summary>
        /// A Peak at or below 0 hides the marker. Otherwise the marker is clamped at 1 and shifted
        /// 2 units left, with a floor of 0: on a 200-wide bar, Peak 0.5 gives 98, Peak 3 gives 198
        /// and Peak 0.005 gives 0. The marker is red when Saturated, otherwise yellow, whatever
        /// IsEnabled is.
        /// </summary>
        private void PaintPeak()
        {
            if (Peak <= 0)
            {
                _peak.Visibility = Visibility.Collapsed;
                return;
            }
            _peak.Visibility = Visibility.Visible;
            _peak.Fill = Saturated ? outOfLimitBrush : activeBrush;
            var position = Peak <= 1 ? Peak : 1;
            var pos = _peak.Margin;
            var left = _totalBar.ActualWidth * position - 2;
            if (left < 0) left = 0;
            pos.Left = left;
            _peak.Margin = pos;
        }

        /// <summary>
        /// Level is clamped only above, at 1, so on a 200-wide bar Level 0.25 gives a fill width of
        /// 50.
        /// </summary>
        private void PaintLevel()
        {
            var position = Level > 1 ? 1 : Level;
            _bar.Width = _totalBar.ActualWidth * position;
        }

        /// <summary>
        /// Both widths come from ActualWidth, so a resize must recompute them.
        /// </summary>
        private void DoseBar_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Repaint(this);
        }
    }
}
