/*
 * Holds the fixed names, event ids, gateway base addresses and data shapes that TangoCreekUtil's
 * event methods assemble into JSON. It also holds a lazily read device id, which both names the
 * session and forms part of the server address. Each event pairs an event id with an event name
 * and a component name; for example, the activation id goes with EULA_ACCEPTED and EULA.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Intel.SBA.Utils
{
    public partial class TangoCreekUtil : TangoCreekBaseClass
    {
        #region Constants

        const string _eventSource = "SBA";

        const string _eula_EventName = "EULA_ACCEPTED";
        const string _eula_Name = "EULA";

        const string _eventType = "AppEventType";

        const string _configure_EventName = "SBA_REGISTRATION";
        const string _configure_Name = "CONFIGURATION";

        const string _upgrade_EventName = "SBA_UPGRADE";
        const string _upgrade_Name = "UPGRADE";

        /// <summary>
        /// 36 is the character count of a GUID written in its hyphenated form.
        /// </summary>
        const int GuidLength = 36;

        /// <summary>
        /// ServerUri appends the device id and a domain query to one of these bases. The trailing
        /// slash is what separates the base from the device id.
        /// </summary>
        const string TestEnvironment = "https://stg1sgateway.telemetry.example/datacollection/v1/";
        const string PreProductionEnvironment = "https://ecv1sgateway.telemetry.example/datacollection/v1/";
        const string ProductionEnvironment = "https://servicegateway.telemetry.example/datacollection/v1/";

        #endregion

        #region Static Globals

        // Activation
        static Guid SbaActivationEventId = new Guid("00000000-0000-0000-0000-000000000011");
        // Registration
        static Guid SbaRegistrationEventId = new Guid("00000000-0000-0000-0000-000000000012");
        // Upgrade
        static Guid SbaUpgradeEventId = new Guid("00000000-0000-0000-0000-000000000013");

        #endregion

        #region Private/Internal fields

        static string _deviceId;
        static Uri _serverUri; // Connect to the server 

        #endregion

        #region Public Properties

        public static string DeviceId
        {
            get
            {
                // A blank value is not cached as a failure: because blank is the trigger, every
                // read retries the registry until a value is found. After that, the stored id is
                // returned without another lookup.
                if (StringUtils.IsTrimmedStringNullOrEmpty(_deviceId))
                {
                    try
                    {
                        RegistryKey sbaKey = RegistryInterface.SbaRegistryKey;
                        // If the value is missing, GetValue returns null and ToString throws; the
                        // catch turns that into an empty string. Callers treat empty as having no
                        // device id and return Error.
                        _deviceId = sbaKey.GetValue("SBAdeviceId").ToString();
                    }
                    catch
                    {
                        _deviceId = string.Empty;
                    }
                }
                return _deviceId;
            }
        }

        #endregion

        #region Structs

        private struct KeyValueObject
        {
            /// <summary>
            /// Json.NET emits these lower-case property names as-is, so they are the wire field
            /// names, and renaming them changes the JSON the server receives.
            /// </summary>
            public string key { get; set; }
            public string value { get; set; }
        };

        #endregion

        #region Internal Classes

        /// <summary>
        /// JsonConvert serializes this whole object. sessionId carries the device id, and the Guid
        /// properties are written in their string form.
        /// </summary>
        private class TangoCreekRequest
        {
            public string type { get; set; }
            public Guid eventId { get; set; }
            public List<KeyValueObject> contextData { get; set; }
            public Guid sessionId { get; set; }
            public string eventSource { get; set; }
            public string eventName { get; set; }
            public Guid serviceOfferingId { get; set; }
            public string componentId { get; set; }
        };

        #endregion
    }
}
