/*
 * Extends the WPF Calendar with two bindable dependency properties: a collection of dates to
 * highlight and the brush to paint them with. Both stay null until they are set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Seldanor.View.GUI.Utilities
{
    public class HighlightableCalendar : Calendar
    {
        /// <summary>
        /// Registered as "HighlightedDates", which has to match the CLR property name for XAML
        /// bindings to resolve it.
        /// </summary>
        public static readonly DependencyProperty HighlightedDatesProperty =
            DependencyProperty.Register("HighlightedDates",
                typeof(ObservableCollection<DateTime>), typeof(HighlightableCalendar),
                new PropertyMetadata(null));

        public static readonly DependencyProperty HighlightBrushProperty =
            DependencyProperty.Register("HighlightBrush", typeof(Brush), typeof(HighlightableCalendar),
                new PropertyMetadata(null));

        public ObservableCollection<DateTime> HighlightedDates
        {
            get { return (ObservableCollection<DateTime>) GetValue(HighlightedDatesProperty); }
            set { SetValue(HighlightedDatesProperty, value); }
        }

        /// <summary>
        /// Shown in designer property grids under a "Highlighting" category.
        /// </summary>
        [Browsable(true)]
        [Category("Highlighting")]
        public Brush HighlightBrush
        {
            get { return (Brush) GetValue(HighlightBrushProperty); }
            set { SetValue(HighlightBrushProperty, value); }
        }
    }
}
