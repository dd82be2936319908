using System;
using System.Windows;
using Visiblox.Charts;

namespace Seldanor.View.GUI.Views.Chart
{
	/// <summary>
	/// Extends <see cref="Visiblox.Charts.Chart"/> to raise a <see cref="PlotAreaChanged"/> event
	/// </summary>
	public class SignalSizeChangedChart : Visiblox.Charts.Chart
	{
		/// <summary>
		/// Raised when the plot area has changed size
		/// </summary>
		public event Action PlotAreaChanged;

		/// <summary>
		/// Called when the plot area changes size.
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
		protected override void PlotAreaSizeChanged(SizeChangedEventArgs e)
		{
			base.PlotAreaSizeChanged(e);
			// The handler is copied to a local so that unsubscribing on another thread between the
			// check and the call cannot cause a null call.
			Action handler = PlotAreaChanged;
			if (handler != null)
				handler();
		}
	}
}
