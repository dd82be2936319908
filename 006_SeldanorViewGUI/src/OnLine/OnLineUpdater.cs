/*
 * Tracks whether an online update service can be reached and keeps an observable list of update
 * notices for the application and for connected instruments. The constructor starts a background
 * loop that pings the service every five seconds. A successful ping sets Alive; a fault,
 * communication or timeout error marks the service down and clears the list on the main window's
 * dispatcher. Callers add entries by asking the service about a software version or an instrument,
 * and every change to the list raises a change notice for AnyUpdates.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using SelvoDor.X2.WebAPI.Models;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.GUI.ViewModels;
using Seldanor.View.Language;
using Seldanor.View.Domain.Utilities;
namespace Seldanor.View.GUI.OnLine {
  public class OnLineUpdater : INotifyPropertyChanged {
    public OnLineUpdater(string connectionString, MainWindowViewModel mainWindowViewModel) {
      AvailableUpdates = new System.Collections.ObjectModel.ObservableCollection<UpdateNotificationMetaDataViewModel>();
      // AnyUpdates is computed from the list and has no setter, so forwarding collection changes
      // is what keeps bindings to it current.
      AvailableUpdates.CollectionChanged += AvailableUpdatesCollectionChanged;
      myOnlineCommunication = new X2OnlineCommunication(connectionString);
      myMainWindowViewModel = mainWindowViewModel;
      // The polling loop never returns, so it holds this task for the life of the process.
      Task.Factory.StartNew(Start);
    }
    private void AvailableUpdatesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => OnPropertyChanged("AnyUpdates");

    public bool Alive {
      get { return myAlive; }
      private set {
        // The notice fires only on a real change, so repeated successful pings do not re-notify
        // bindings while the service stays reachable.
        if (myAlive == value) return;

        myAlive = value;
        OnPropertyChanged("Alive");
      }
    }

    private void Start() {
      while (true) {
        try {
          myOnlineCommunication.IsAlive();
          Alive = true;
        }
        catch (FaultException e) {
          StopCommunication();
          RsVLogger.Log(e.Message, e);
        }
        catch (CommunicationException) {
          StopCommunication();
        }
        catch (TimeoutException e) {
          StopCommunication();
          RsVLogger.Log(e.Message, e);
        }

        Thread.Sleep(5000);
      }
    }

    public void StopCommunication() {
      // The UI observes the collection, so a call from the polling thread is queued onto the
      // dispatcher and the method runs again there.
      if (!myMainWindowViewModel.Dispatcher.CheckAccess()) {
        myMainWindowViewModel.Dispatcher.BeginInvoke(new Action(StopCommunication));
        return;
      }

      Alive = false;
      if (AvailableUpdates.Count > 0)
        AvailableUpdates.Clear();
    }

    public void AddSelvoDorViewUpdate(int interfaceGeneration, string softwareVersion) {
      IsSoftwareUpdateAvailableRequest request = CreateSwUpdateRequest(softwareVersion, interfaceGeneration);

      IsSoftwareUpdateAvailableResponse response = myOnlineCommunication.IsUpdateAvailable(request);

      // A null response means the service offered nothing, so no entry is added.
      if (response == null) return;

      string ver = response.SoftwareVersion;
      string url = response.MarketVersion;
      AvailableUpdates.Add(new UpdateNotificationRsViewMetaDataViewModel(mySelvodorViewSoftwareId, interfaceGeneration, ver, "../resources/SelvoDorView.ico", url, myMainWindowViewModel, myOnlineCommunication, this));
    }

    public void AddInstrumentUpdate(IInstrumentController instrumentController) {
      IsInstrumentUpdateAvailableResponse instrumentUpdateResponse = myOnlineCommunication.IsUpdateAvailable(new IsInstrumentUpdateAvailableRequest { InstrumentInfo = instrumentController.InstrumentInfo });

      if (instrumentUpdateResponse == null) return;

      AvailableUpdates.Add(new UpdateNotificationX2BaseUnitMetaDataViewModel(myBaseUnitName, instrumentUpdateResponse.VersionCode.ToString(), "../resources/selvodor.ico", instrumentUpdateResponse.MarketVersion, myMainWindowViewModel, myOnlineCommunication, instrumentController, this));
    }

    private static IsSoftwareUpdateAvailableRequest CreateSwUpdateRequest(string softwareVersion, int generation) {
      return new IsSoftwareUpdateAvailableRequest {
        InterfaceGeneration = generation,
        SoftwareVersion = softwareVersion,
        SoftwareId = mySelvodorViewSoftwareId
      };
    }

    public void ClearInstrumentUpdates() {
      // Entries are copied to a list first because removing items while enumerating the collection
      // would throw. Every entry except the application's own update counts as an instrument
      // update.
      System.Collections.Generic.List<UpdateNotificationMetaDataViewModel> instrumentRefreshes = AvailableUpdates.Where(it => !(it is UpdateNotificationRsViewMetaDataViewModel)).ToList();
      foreach (UpdateNotificationMetaDataViewModel instrumentUpdate in instrumentRefreshes)
        AvailableUpdates.Remove(instrumentUpdate);
    }

    private const string mySelvodorViewSoftwareId = "SelvoDor View";
    private readonly X2OnlineCommunication myOnlineCommunication;
    private readonly MainWindowViewModel myMainWindowViewModel;
    private bool myAlive;
    private readonly string myBaseUnitName = Strings.X2Controller_X2Controller_X2_Base_unit;

    public System.Collections.ObjectModel.ObservableCollection<UpdateNotificationMetaDataViewModel> AvailableUpdates { get; }
    public bool AnyUpdates => AvailableUpdates.Any();

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
}
