using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Seldanor.View.GUI.ViewModels;

namespace Seldanor.View.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for MeasurementBrowser.xaml: the days with sessions stored on an
    /// instrument, the sessions of the selected day and their import.
    /// </summary>
    public partial class MeasurementBrowser : Window
    {
        private MeasurementBrowserViewModel viewModel;

        public MeasurementBrowser(Window owner)
        {
            InitializeComponent();
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            Owner = owner;
            // DialogManager sets the view model after construction.
            DataContextChanged += MeasurementBrowser_OnDataContextChanged;
        }

        private void MeasurementBrowser_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= ViewModel_OnPropertyChanged;
            }
            viewModel = DataContext as MeasurementBrowserViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged += ViewModel_OnPropertyChanged;
            }
        }

        private void ViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raised on the UI thread once the day's sessions are listed or an import has ended:
            // the rows are rebuilt, so each one asks again whether all its measurements are imported.
            if (e.PropertyName == MeasurementBrowserViewModel.MeasurementListUpdatedString)
            {
                sessionGrid.Items.Refresh();
            }
        }

        private void SessionGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view model takes the selected sessions as an enumerator.
            viewModel?.SelectedMeasurementsChanged.Execute(sessionGrid.SelectedItems.GetEnumerator());
        }
    }
}
