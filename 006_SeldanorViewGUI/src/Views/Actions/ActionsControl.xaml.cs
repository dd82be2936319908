using System.Windows;
using System.Windows.Controls;
using Seldanor.View.Domain.InstrumentCommunication;

namespace Seldanor.View.GUI.Views.Actions
{
    /// <summary>
    /// Interaction logic for ActionsControl.xaml
    /// </summary>
  public  partial class ActionsControl : UserControl
    {
        /// <summary>
        /// The instrument the action is performed on.
        /// </summary>
        public static readonly DependencyProperty InstrumentControllerProperty = DependencyProperty.Register(
            "InstrumentController", typeof(IInstrumentController), typeof(ActionsControl), new PropertyMetadata(null));

        /// <summary>
        /// The XAML binds _image to the action's image; the text is set when the action changes.
        /// </summary>
        public ActionsControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        public IInstrumentController InstrumentController
        {
            get { return (IInstrumentController)GetValue(InstrumentControllerProperty); }
            set { SetValue(InstrumentControllerProperty, value); }
        }

        /// <summary>
        /// A toggle action shows the name of its current state, any other action its name.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var toggleAction = DataContext as ToggleSensorAction;
            _text.Text = toggleAction != null
                             ? (toggleAction.State ? toggleAction.OnName : toggleAction.OffName)
                             : (DataContext as SensorAction)?.Name;
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var action = DataContext as SensorAction;
            if (action == null)
            {
                return;
            }

            InstrumentController?.PerformAction(action.SensorKey, action.Key);
        }
    }
}
