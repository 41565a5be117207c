/*
 * Declares the WCF REST contract for the GA5K device: each operation's attributes fix the HTTP
 * method, the URI template and the XML message shape. A WebChannelFactory builds a client proxy
 * from it, which GA5KService wraps. Reads use GET with bare XML replies, while commands use POST
 * or DELETE with values carried in the path or query string.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;

namespace Peldarix.GA5K.Comms
{
    /// <summary>
    /// The attributes on these members alone decide the wire format; renaming a parameter without
    /// renaming its {placeholder} breaks URI mapping.
    /// </summary>
    [ServiceContract]
    public interface IGA5KService
    {
        #region configuration

        /// <summary>
        /// The settings object is sent as a bare XML body with no wrapper element; the device
        /// answers with an integer result.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/config", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, Method = "POST")]
        int CommitSettings(DeviceSettings settings);

        /// <summary>
        /// Integer query values are converted to text and placed in the URI when the request is
        /// built.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/config?mode={mode}&detail={detail}", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml)]
        DeviceSettings ReturnAllSettings(int mode, int detail);

        /// <summary>
        /// Category and Item each fill one path segment, so neither value can hold a slash without
        /// escaping.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/config/{Category}/{Item}?mode={mode}&detail={detail}", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml)]
        DeviceSettings GetSetting(string Category, string Item, int mode, int detail);

        #endregion

        #region channel readings
        
        /// <summary>
        /// The channel and mode strings fill path segments, and qty goes in the query string.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/hw/channels/{channel}/{mode}?qty={qty}", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        GasChannels ReturnReadings(string channel, string mode, int qty);

        [OperationContract]
        [WebGet(UriTemplate = "/hw/channels", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        GasChannels ReturnAllReadings();

        [OperationContract]
        [WebGet(UriTemplate = "/sys", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        SystemInformation ReturnSystemInformation();

        [OperationContract]
        [WebGet(UriTemplate = "/channels", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        DiagnosticsChannels ReturnDiagnostics();

        #endregion
        
        #region operating system control/monitoring

        [OperationContract]
        [WebGet(UriTemplate = "/sys/services", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        Services GetServicesInfo();

        [OperationContract]
        [WebGet(UriTemplate = "/sw", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        Apps GetApps();

        #endregion

        #region database

        /// <summary>
        /// The whole query text travels as one path segment of a GET request, so it is bound by URI
        /// length and escaping.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/sql/{query}", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        SQLQuery QueryDB(string query);

        #endregion
     
        /// <summary>
        /// No format is given, so WCF defaults apply (XML, bare body); both values go in the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/sys/services/{id}/{action}")]
        void ServiceControl(string id, string action);

        #region processes control/monitoring

        [OperationContract]
        [WebGet(UriTemplate = "/sys/processes", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        Processes GetProcessesInfo();

        #endregion

        [OperationContract]
        [WebGet(UriTemplate = "/sys/status", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        Status GetStatus();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/sys/processes/{name}/{action}")]
        void ProcessControl(string name, string action);

        #region hardware state control/monitoring
        /// <summary>
        /// The C# default values only help .NET callers; both values are always written into the
        /// query string.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/logchans?update={update}&adconly={adconly}", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        LogicalChannels GetLogicalChannels(int update = 0, int adconly = 1);

        [OperationContract]
        [WebInvoke(UriTemplate = "/hw/pump/{state}", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, Method = "POST")]
        void SwitchPumpState(string state);

        [OperationContract]
        [WebInvoke(UriTemplate = "/hw/solenoid/{state}", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, Method = "POST")]
        void SwitchSolenoidState(string state);

        /// <summary>
        /// The backlight mode goes in the path, and the level and persist flag go in the query
        /// string.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/hw/backlight/{mode}?level={newLevel}&persist={persist}", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, Method = "POST")]
        void SetBacklight(string mode, int newLevel, bool persist);

        #endregion

        #region file management

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/files")]
        void UploadFile(FileTransfer file);

        [OperationContract]
        [WebGet(UriTemplate = "/files/{path}", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        Files GetDirectory(string path);

        /// <summary>
        /// Same path as GetDirectory; the added get=1 query selects the file content reply instead
        /// of the directory listing.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/files/{path}?get=1", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        FileContent GetFile(string path);
        #endregion
        #region clock

        /// <summary>
        /// Returns the raw Message instead of a contract, so the caller reads the body attributes
        /// itself (see GA5KService.GetClock).
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/clock", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        Message GetClock();

        /// <summary>
        /// The new time is serialized as the POST body, since the URI template has no placeholder
        /// for it.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/clock")]
        void SetClock(DateTime newTimeDate);
        #endregion

        /// <summary>
        /// Takes no arguments: the whole path, including its fixed final segment, is literal.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "/memory/coldstart/2F29C406-2103-4F3D-BBBE-3348E6E10758")]
        void ColdStart();

        /// <summary>
        /// The key goes in the path, and the value name and wildcard flag in the query string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "/reg/{key}?vn={valuename}&wildcard={wildcard}")]
        void DeleteRegistryItem(string key, string valuename, bool wildcard);

        /// <summary>
        /// A DELETE whose reply body is deserialized into a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "/memory/{mode}")]
        bool ClearMemory(string mode);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/Sys/Off")]
        void SwitchOff();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/Sys/Reset")]
        void Reset();
        
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/Sys/ReloadCfg")]
        void ReloadConfiguration();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/Sys/SetFirstTime")]
        void VerificationReset();

        [OperationContract]
        [WebGet(UriTemplate = "/eventlog", BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        EventLog GetEventLog();

        /// <summary>
        /// Byte and UInt32 values are written in decimal text in the query string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/hw/key/?key={virtualKeyCode}&scan={hwScanCode}&flags={flags}&extra={extraInfo}")]
        void PressKey(byte virtualKeyCode, byte hwScanCode, UInt32 flags, UInt32 extraInfo);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/Sys/USB/{mode}")]
        void ChangeUSBMode(string mode);

        /// <summary>
        /// GET reply deserialized into the Storage contract defined in Comms.cs.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/sys/storage", BodyStyle = WebMessageBodyStyle.Bare, 
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml)]
        Storage GetStorage();
    }
}
