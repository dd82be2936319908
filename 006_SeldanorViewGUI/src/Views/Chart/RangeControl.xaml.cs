/*
 * Shows a pan box over a full data range (Range), where grid columns 0 and 2 are pixel margins
 * whose widths mark the visible subrange (Bounds). UpdatePanBox turns a subrange into margin
 * widths, and UpdateExposedBounds turns the widths back into Bounds. Dragging the centre thumb
 * moves width from one margin to the other. Depending on IsUpdateOnMouseUp, the drag either raises
 * PannerMoved with each intermediate min and max, or writes Bounds once when the drag ends.
 * Setting Range recomputes Bounds, and changes to Range and Bounds are reported through
 * PropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Visiblox.Charts;

namespace Seldanor.View.GUI.Views.Chart
    {
    /// <summary>
    /// Interaction logic for RangeControl.xaml
    /// </summary>
	public partial class RangeControl : UserControl
	{
		/// <summary>
		/// The Range dependency property.
		/// </summary>
		public static DependencyProperty RangeProperty = DependencyProperty.Register(
		"Range",
		typeof(DoubleRange),
		typeof(RangeControl),
		new PropertyMetadata(null, OnRangePropertyChanged));
		/// <summary>
		/// The Bounds dependency property.
		/// </summary>
		public static DependencyProperty BoundsProperty = DependencyProperty.Register(
		"Bounds",
		typeof(DoubleRange),
		typeof(RangeControl),
		new PropertyMetadata(null, OnBoundsPropertyChanged));
		/// <summary>
		/// Defaults to true, so Bounds is written only when a thumb drag completes. When false,
		/// each drag step raises PannerMoved instead and leaves Bounds unchanged.
		/// </summary>
		public static DependencyProperty IsUpdateOnMouseUpProperty = DependencyProperty.Register(
		"IsUpdateOnMouseUp",
		typeof(bool),
		typeof(RangeControl),
		new PropertyMetadata(true));
		/// <summary>
		/// Event called when property changes for data binding
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public RangeControl()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
			this.SizeChanged += new SizeChangedEventHandler(this.RangeControlSizeChanged);
		}

		/// <summary>
		/// Gets or sets the Range. This is a dependency property.
		/// </summary>
		/// <value>The Range.</value>
		public DoubleRange Range
		{
			get { return (DoubleRange)this.GetValue(RangeProperty); }
			set { this.SetValue(RangeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the Bounds. This is a dependency property.
		/// </summary>
		/// <value>The Bounds.</value>
		public DoubleRange Bounds
		{
			get { return (DoubleRange)this.GetValue(BoundsProperty); }
			set { this.SetValue(BoundsProperty, value); }
		}

		public bool IsUpdateOnMouseUp
		{
			get { return (bool)this.GetValue(IsUpdateOnMouseUpProperty); }
			set { this.SetValue(IsUpdateOnMouseUpProperty, value); }

		}

		/// <summary>
		/// Raised with (min, max) during a drag, only when IsUpdateOnMouseUp is false.
		/// </summary>
		public event Action<double, double> PannerMoved;



		/// <summary>
		/// Range must be set and have a nonzero span. For example, Range 0..100, ActualWidth 200
		/// and range 20..70 give 2 pixels per unit, so the left column gets 40 and the right column
		/// gets 60.
		/// </summary>
		public void UpdatePanBox(DoubleRange range)
		{
			ColumnDefinition leftColumn = this.rangeControlGrid.ColumnDefinitions[0];
			ColumnDefinition rightColumn = this.rangeControlGrid.ColumnDefinitions[2];

			double n = this.Range.Maximum - this.Range.Minimum;
			double width = this.ActualWidth;

			double leftOffset = Math.Abs(this.Range.Minimum - range.Minimum);
			double rightOffset = Math.Abs(this.Range.Maximum - range.Maximum);

			leftColumn.Width = new System.Windows.GridLength(leftOffset * (width / n));
			rightColumn.Width = new System.Windows.GridLength(rightOffset * (width / n));
		}

		/// <summary>
		/// Inverse of UpdatePanBox. With the same numbers, min = 0 + 100*(40/200) = 20 and max =
		/// 100 - 100*(60/200) = 70. It returns early before layout, while ActualWidth is still
		/// zero.
		/// </summary>
		private void UpdateExposedBounds()
		{
			if (this.Range == null) return;

			double n = this.Range.Maximum - this.Range.Minimum;
			double width = this.ActualWidth;

			if (width <= 0) return;

			double leftWidth = this.rangeControlGrid.ColumnDefinitions[0].Width.Value;
			double rightWidth = this.rangeControlGrid.ColumnDefinitions[2].Width.Value;

			var max = this.Range.Maximum + (-n * (rightWidth / width));
			var min = this.Range.Minimum + (n * (leftWidth / width));

			this.Bounds = new DoubleRange(min, max);
		}

		private void CentreThumbDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			if (this.Range == null) return;

			// A rightward drag grows the left column (0) and shrinks the right column (2).
			ColumnDefinition rightColumn = this.rangeControlGrid.ColumnDefinitions[2];
			double rightWidth = rightColumn.Width.Value;

			ColumnDefinition leftColumn = this.rangeControlGrid.ColumnDefinitions[0];
			double leftWidth = leftColumn.Width.Value;

			double change = e.HorizontalChange;
			// A rightward step larger than the right margin is cut to that margin, so the box
			// stops at the right edge.
			if (e.HorizontalChange > 0)
			{
				if (rightWidth - change < 0) change = rightWidth;
				else if (leftWidth + change < 0) change = -leftWidth;
			}

			// A leftward step past the left edge moves all of the left margin into the right one.
			// For example, left 40, right 60 and change -50 give left 0 and right 100.
			if (leftWidth + change < 0)
			{
				rightWidth += leftWidth;
				leftWidth = 0;
			}
			else
			{
				rightWidth -= change;
				leftWidth += change;
			}

			leftColumn.Width = new System.Windows.GridLength(leftWidth);
			rightColumn.Width = new System.Windows.GridLength(rightWidth);

			// Uses the same mapping as UpdateExposedBounds, but sends the result to PannerMoved
			// instead of Bounds.
			if (this.IsUpdateOnMouseUp == false)
			{
				double n = this.Range.Maximum - this.Range.Minimum;
				double width = this.ActualWidth;

				double leftWidth1 = this.rangeControlGrid.ColumnDefinitions[0].Width.Value;
				double rightWidth1 = this.rangeControlGrid.ColumnDefinitions[2].Width.Value;

				var max = this.Range.Maximum + (-n * (rightWidth1 / width));
				var min = this.Range.Minimum + (n * (leftWidth1 / width));

				if (PannerMoved != null) PannerMoved(min, max);
			}
		}

		private static void OnBoundsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeControl control = (RangeControl)d;
			control.OnPropertyChanged("Bounds");
		}
		
		private static void OnRangePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeControl control = (RangeControl)d;
			control.OnPropertyChanged("Range");
			// A new Range reinterprets the existing pixel margins, so Bounds is recomputed against
			// it.
			control.UpdateExposedBounds();
		}

		private void RangeControlSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Column widths are in pixels and are not rescaled here. Listeners of Resized receive
			// no size arguments.
			if (this.Resized != null) Resized();
		}

		public event Action Resized;

		private void ThumbDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			if (this.IsUpdateOnMouseUp) UpdateExposedBounds();
		}

		/// <summary>
		/// Called when property is changed.
		/// </summary>
		/// <param name="property">Name of the changed property</param>
		protected void OnPropertyChanged(string property)
		{
			if (PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
			}
		}
	}
}
