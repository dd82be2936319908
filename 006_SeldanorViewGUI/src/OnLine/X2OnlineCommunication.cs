using System;
using System.ServiceModel;
using SelvoDor.X2.WebAPI.Models;
namespace Seldanor.View.GUI.OnLine {
  /// <summary>
  /// The operations of the online update service that the program calls.
  /// </summary>
  [ServiceContract]
  public interface IX2OnlineService {
    [OperationContract]
    bool IsAlive();

    [OperationContract(Name = "IsSoftwareUpdateAvailable")]
    IsSoftwareUpdateAvailableResponse IsUpdateAvailable(IsSoftwareUpdateAvailableRequest request);

    [OperationContract(Name = "IsInstrumentUpdateAvailable")]
    IsInstrumentUpdateAvailableResponse IsUpdateAvailable(IsInstrumentUpdateAvailableRequest request);

    [OperationContract]
    DownloadSoftwareUpdateResponse DownloadSoftware(DownloadSoftwareUpdateRequest request);
  }

  /// <summary>
  /// Client of the online update service at the address in connectionString. Every call opens a
  /// channel of its own, so one failed call leaves the next poll unaffected. Failures come out as
  /// FaultException, CommunicationException or TimeoutException.
  /// </summary>
  public class X2OnlineCommunication {
    public X2OnlineCommunication(string connectionString) {
      BasicHttpSecurityMode securityMode = connectionString.StartsWith(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None;
      // The software download is one streamed reply of any size.
      BasicHttpBinding binding = new BasicHttpBinding(securityMode) { TransferMode = TransferMode.StreamedResponse, MaxReceivedMessageSize = long.MaxValue };
      myChannelFactory = new ChannelFactory<IX2OnlineService>(binding, new EndpointAddress(connectionString));
    }

    public bool IsAlive() => Call(service => service.IsAlive());

    public IsSoftwareUpdateAvailableResponse IsUpdateAvailable(IsSoftwareUpdateAvailableRequest request) => Call(service => service.IsUpdateAvailable(request));

    public IsInstrumentUpdateAvailableResponse IsUpdateAvailable(IsInstrumentUpdateAvailableRequest request) => Call(service => service.IsUpdateAvailable(request));

    public DownloadSoftwareUpdateResponse DownloadSoftware(DownloadSoftwareUpdateRequest request) {
      IX2OnlineService service = myChannelFactory.CreateChannel();
      try {
        // The channel is left open: the reply's File stream is read from it after the call.
        return service.DownloadSoftware(request);
      }
      catch {
        ((IClientChannel)service).Abort();
        throw;
      }
    }

    private TResult Call<TResult>(Func<IX2OnlineService, TResult> call) {
      IX2OnlineService service = myChannelFactory.CreateChannel();
      try {
        TResult result = call(service);
        ((IClientChannel)service).Close();
        return result;
      }
      catch {
        ((IClientChannel)service).Abort();
        throw;
      }
    }

    private readonly ChannelFactory<IX2OnlineService> myChannelFactory;
  }
}
