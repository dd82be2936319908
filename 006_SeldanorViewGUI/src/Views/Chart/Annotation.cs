using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Seldanor.View.GUI.Views.Chart
{
    /// <summary>
    /// A small borderless window over the chart that shows the ContentText of its DataContext (an
    /// AnnotationViewModel) with its upper left corner at a point of the chart. A click closes it.
    /// </summary>
    public class Annotation : Window
    {
        public Annotation(ChartControl chart, Window owner, Point point)
        {
            Owner = owner;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            ShowActivated = false;

            // PointToScreen gives device pixels; the window is placed in device-independent ones.
            var screenPoint = chart.PointToScreen(point);
            var source = PresentationSource.FromVisual(chart);
            if (source?.CompositionTarget != null)
            {
                screenPoint = source.CompositionTarget.TransformFromDevice.Transform(screenPoint);
            }
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = screenPoint.X;
            Top = screenPoint.Y;

            var text = new TextBlock { Margin = new Thickness(6) };
            text.SetBinding(TextBlock.TextProperty, "ContentText");
            Content = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = text };

            MouseLeftButtonDown += (sender, e) => Close();
        }
    }
}
