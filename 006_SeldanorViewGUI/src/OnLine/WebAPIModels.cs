using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
namespace SelvoDor.X2.WebAPI.Models {
  /// <summary>
  /// Asks whether a newer version of a program exists for the given interface generation.
  /// </summary>
  [DataContract]
  public class IsSoftwareUpdateAvailableRequest {
    [DataMember] public int InterfaceGeneration { get; set; }
    [DataMember] public string SoftwareVersion { get; set; }
    [DataMember] public string SoftwareId { get; set; }
  }

  /// <summary>
  /// The newest version; the service answers null when there is none.
  /// </summary>
  [DataContract]
  public class IsSoftwareUpdateAvailableResponse {
    [DataMember] public string SoftwareVersion { get; set; }
    [DataMember] public string MarketVersion { get; set; }
  }

  /// <summary>
  /// Asks whether newer firmware exists for an instrument, described by its zipped meta files.
  /// </summary>
  [DataContract]
  public class IsInstrumentUpdateAvailableRequest {
    [DataMember] public byte[] InstrumentInfo { get; set; }
  }

  /// <summary>
  /// The newest firmware; the service answers null when there is none.
  /// </summary>
  [DataContract]
  public class IsInstrumentUpdateAvailableResponse {
    [DataMember] public int VersionCode { get; set; }
    [DataMember] public string MarketVersion { get; set; }
  }

  /// <summary>
  /// Names the version to download, as IsUpdateAvailable gave it.
  /// </summary>
  [MessageContract]
  public class DownloadSoftwareUpdateRequest {
    [MessageBodyMember] public int InterfaceGeneration { get; set; }
    [MessageBodyMember] public string SoftwareId { get; set; }
    [MessageBodyMember] public string SoftwareVersion { get; set; }
  }

  /// <summary>
  /// The zip file as a stream, read while it arrives; its length travels in a header.
  /// </summary>
  [MessageContract]
  public class DownloadSoftwareUpdateResponse {
    [MessageHeader] public long FileLength { get; set; }
    [MessageBodyMember] public Stream File { get; set; }
  }
}
