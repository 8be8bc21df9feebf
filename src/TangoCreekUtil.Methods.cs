/*
 * Sends telemetry events to an HTTP gateway. Each public event method first checks for a network
 * and a device id, then fills a TangoCreekRequest with fixed names and machine details, serializes
 * it to JSON and passes it to HttpPostEvent, which POSTs to ServerUri. ServerUri is built on first
 * use from the platform, the device id and the domain id, then cached in _serverUri. Results are
 * CommandStatus values cast to int, not exceptions, except when the device id is not a GUID,
 * because then new Guid throws out of the event method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using Newtonsoft.Json;

namespace Intel.SBA.Utils
{
    public partial class TangoCreekUtil : TangoCreekBaseClass
    {
        #region Public static methods

        /// <summary>
        /// Sends the licence-acceptance event with hardware details; returns NoAvailableConnection
        /// without posting when no network interface is up, and Error when the registry holds no
        /// device id.
        /// </summary>
        public static int EulaAcceptanceEvent()
        {
            // GetIsNetworkAvailable only reports that some non-loopback interface is up, not that
            // the gateway is reachable. An unreachable server shows up later as Error from
            // HttpPostEvent.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                SbaLogger.Instance.Warning("No Network avalible. Eula Acceptance was not sent");
                return (int)CommandStatus.NoAvailableConnection;
            }

            // This check must come before the request is built, because new Guid(DeviceId) below
            // throws on an empty string. It also keeps ServerUri from being built with an empty
            // device-id segment.
            if (StringUtils.IsTrimmedStringNullOrEmpty(DeviceId))
            {
                return (int)CommandStatus.Error;
            }

            // Nine fixed context entries describe the OS and hardware, and their keys, including
            // those with spaces, are sent verbatim as JSON strings.
            TangoCreekRequest request = new TangoCreekRequest()
            {
                type = _eventType,
                eventId = SbaActivationEventId,
                contextData = new List<KeyValueObject>()
                {
                    new KeyValueObject{key = "OsVersion", value = GetFullWindowsVersion()},
                    new KeyValueObject{key = "Country", value = GeoLocationHelper.GetMachineLocation()},
                    new KeyValueObject{key = "OsArchitecture", value = PlatformDetector.Is64BitOperatingSystem()? "64":"32"},
                    new KeyValueObject{key = "Processor Name", value = BottomAppHelper.GetProcessorName()},
                    new KeyValueObject{key = "Board Name", value = BottomAppHelper.GetBoardName()},
                    new KeyValueObject{key = "Board Manufacturer", value = BottomAppHelper.GetBoardManufacturer()},
                    new KeyValueObject{key = "Product Name", value = BottomAppHelper.GetProductName()},
                    new KeyValueObject{key = "Product Vendor", value = BottomAppHelper.GetBoardVendor()},
                    new KeyValueObject{key = "Video Controller Name", value = BottomAppHelper.GetVideoConrollerName()}
                },
                sessionId = new Guid(DeviceId),
                eventSource = _eventSource,
                eventName = _eula_EventName,
                componentId = _eula_Name,
                serviceOfferingId = new Guid(SbaServiceOfferingId),
            };

            string resellerId = BottomAppHelper.GetResellerId();
            // ResellerId is sent only when non-blank, and when present it is the tenth and last
            // context entry.
            if (!string.IsNullOrEmpty(resellerId.Trim()))
            {
                request.contextData.Add(new KeyValueObject { key = "ResellerId", value = resellerId });
            }

            string jsonData = JsonConvert.SerializeObject(request);
            return HttpPostEvent(jsonData);
        }

        /// <summary>
        /// Sends the lighter configuration event with only OS and country details; the same
        /// network and empty-DeviceId rules apply.
        /// </summary>
        public static int ConfigurationNotificationEvent()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                SbaLogger.Instance.Warning("No Network avalible. Configuration notification was not sent");
                return (int)CommandStatus.NoAvailableConnection;
            }

            if (StringUtils.IsTrimmedStringNullOrEmpty(DeviceId))
            {
                return (int)CommandStatus.Error;
            }

            // Same shape as the licence event, but with the registration id and names and only the
            // three OS and country entries.
            TangoCreekRequest request = new TangoCreekRequest()
            {
                type = _eventType,
                eventId = SbaRegistrationEventId,
                contextData = new List<KeyValueObject>()
                {
                    new KeyValueObject{key = "OsVersion", value = GetFullWindowsVersion()},
                    new KeyValueObject{key = "Country", value = GeoLocationHelper.GetMachineLocation()},
                    new KeyValueObject{key = "OsArchitecture", value = PlatformDetector.Is64BitOperatingSystem()? "64":"32"},
                },
                sessionId = new Guid(DeviceId),
                eventSource = _eventSource,
                eventName = _configure_EventName,
                componentId = _configure_Name,
                serviceOfferingId = new Guid(SbaServiceOfferingId),
            };


            string jsonData = JsonConvert.SerializeObject(request);
            return HttpPostEvent(jsonData);
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Returns OK once the full response body has been read. Any exception along the way
        /// returns Error, including an HTTP error status, since GetResponse throws WebException for
        /// those.
        /// </summary>
        private static int HttpPostEvent(string jsonData)
        {
            // POST the json data

            try
            {
                HttpWebRequest http = (HttpWebRequest)WebRequest.Create(ServerUri);
                http.ContentType = "application/json";
                http.Method = "POST";

                // POST data all at once
                Byte[] bytes = Encoding.UTF8.GetBytes(jsonData);
                // ContentLength is the UTF-8 byte count, not the string length: "é" is one char
                // but two bytes, so jsonData.Length would under-declare the body. It must be set
                // before GetRequestStream opens the body.
                http.ContentLength = bytes.Length;

                Stream writer = http.GetRequestStream();
                writer.Write(bytes, 0, bytes.Length);
                // Closing the request stream completes the body, and only then does GetResponse
                // send the request and wait for the reply.
                writer.Close();

                HttpWebResponse response = (HttpWebResponse)http.GetResponse();
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // The body is read and discarded; what decides the result is only reaching
                    // this point without an exception.
                    reader.ReadToEnd();
                    return (int)CommandStatus.OK;
                }
            }
            // Error in posting
            catch (Exception e)
            {
                SbaLogger.Instance.Error("Cannot contact Tango Creek servers for event track");
                SbaLogger.Instance.Error(e);
            }

            return (int)CommandStatus.Error;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Joins the Version's string form and the edition with a space; for example, version 6.2
        /// and edition Pro give "6.2 Pro". Both event methods send this as OsVersion.
        /// </summary>
        public static string GetFullWindowsVersion()
        {
            Version version = WindowsVersion.Version;
            string edition = WindowsVersion.Edition;

            return  version + " " + edition;
        }

        #endregion

        #region Private Properties

        private static Uri ServerUri
        {
            get
            {
                // Built only once. If new Uri throws, HttpPostEvent's catch turns it into Error
                // and _serverUri stays null, so the next call tries again.
                if (_serverUri == null)
                {
                    StringBuilder uri = new StringBuilder();

                    // CloverTrail always targets the pre-production gateway, while other platforms
                    // choose by Conditions.IsPreProduction. Both branches then append the device
                    // id and the domain-id query.
                    if (PlatformFeatureManager.Instance.MyPlatform == Platform.CloverTrail)
                    {
                        uri.Append(PreProductionEnvironment);
                        uri.Append(DeviceId);
                        uri.Append("/events?domainid=");
                        uri.Append(SbaDomainId);
                    }
                    else
                    {
                        uri.Append(Conditions.IsPreProduction ? PreProductionEnvironment : ProductionEnvironment);
                        uri.Append(DeviceId);
                        uri.Append("/events?domainid=");
                        uri.Append(SbaDomainId);
                    }                    

                    _serverUri = new Uri(uri.ToString());
                }

                return _serverUri;
            }
        }

        #endregion
    }
}
