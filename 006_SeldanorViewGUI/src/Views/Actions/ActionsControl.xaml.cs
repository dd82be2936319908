using System.Windows.Controls;

namespace Seldanor.View.GUI.Views.Actions
{
    /// <summary>
    /// Interaction logic for ActionsControl.xaml
    /// </summary>
  public  partial class ActionsControl : UserControl
    {

        /// <summary>
        /// This only loads the XAML; nothing here assigns a source to _image.
        /// </summary>
        public ActionsControl()
        {
            InitializeComponent();
        }
    }
}
