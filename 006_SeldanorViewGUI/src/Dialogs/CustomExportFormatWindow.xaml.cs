/*
 * Hosts a dialog bound to a supplied export-format view model, placed over its owner or centered
 * on screen when there is none, and keeps it from shrinking below its first size.
 */
using System.Windows;

using Seldanor.View.GUI.ViewModels;

namespace Seldanor.View.GUI.Dialogs {
  /// <summary>
  /// Interaction logic for CustomExportFormatWindow.xaml
  /// </summary>
  public partial class CustomExportFormatWindow : Window {

    public CustomExportFormatWindow() {
      InitializeComponent();
    }

    public CustomExportFormatWindow(CustomExportFormatViewModel customExportFormatViewModel, Window owner) {
      DataContext = customExportFormatViewModel;
      Loaded += CustomExportFormatWindowLoaded;
      InitializeComponent();
      if (owner == null) {
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
      }
      Owner = owner;
    }

    /// <summary>
    /// Runs after layout has sized the window, so its starting Height and Width become the smallest
    /// size the user can resize it to.
    /// </summary>
    private void CustomExportFormatWindowLoaded(object sender, RoutedEventArgs e) {
      MinHeight = Height;
      MinWidth = Width;
    }
  }
}
