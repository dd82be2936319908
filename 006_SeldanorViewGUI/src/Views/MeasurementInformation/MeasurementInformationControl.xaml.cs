namespace Seldanor.View.GUI.Views.MeasurementInformation
{
    /// <summary>
    /// Interaction logic for MeasurementInformationControl.xaml: the detector, time, metadata and
    /// notes of the selected measurement.
    /// </summary>
    public partial class MeasurementInformationControl
    {
        public MeasurementInformationControl()
        {
            InitializeComponent();
        }
    }
}
