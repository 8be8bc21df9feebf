/*
 * Tests how TangoCreekUtil builds the device id, the full Windows version and the two telemetry
 * events, reading the events back from the log the local gateway writes. xUnit creates the class
 * for each test, so the constructor restores the device id and the Professional edition that some
 * tests remove. PostAndReadEvent notes the log's length, posts one event, then reads only the
 * bytes appended after it and splits the single new line into request path and JSON body;
 * ContextData flattens the body's key/value list. The machine registry values and environment
 * variables the tests change stay changed after they finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Intel.SBA.Utils.Tests
{
    /// <summary>
    /// The telemetry events need the gateway stand-in running: stubs/telemetry-gateway/gateway.sh.
    /// </summary>
    public class TangoCreekUtilTests
    {
        private const string EventLog = "/tmp/telemetry-gateway/events.log";
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string BiosKey = @"HARDWARE\DESCRIPTION\System\BIOS";

        public TangoCreekUtilTests()
        {
            TestRegistry.SetMachineValue(RegistryInterface.SbaRegistryKeyPath, "SBAdeviceId", TestRegistry.DeviceId);
            TestRegistry.SetMachineValue(CurrentVersionKey, "EditionID", "Professional");
        }

        [Fact]
        public void DeviceIdAndWindowsVersionComeFromTheRegistry()
        {
            Assert.Equal(TestRegistry.DeviceId, TangoCreekUtil.DeviceId);
            // The full version is OSVersion.Version, a space and the edition, such as "6.2.9200.0
            // Professional".
            Assert.Equal(Environment.OSVersion.Version + " Professional", TangoCreekUtil.GetFullWindowsVersion());

            TestRegistry.SetMachineValue(CurrentVersionKey, "EditionID", null);
            // Without an EditionID the edition part is empty but the separating space remains.
            Assert.Equal(Environment.OSVersion.Version + " ", TangoCreekUtil.GetFullWindowsVersion());
        }

        [Fact]
        public void EulaAcceptanceEventPostsTheHardwareAndTheResellerWhenThereIsOne()
        {
            TestRegistry.SetMachineValue(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString", "Intel(R) Core(TM) i5-3470 CPU");
            TestRegistry.SetMachineValue(BiosKey, "BaseBoardProduct", "DQ77MK");
            TestRegistry.SetMachineValue(BiosKey, "BaseBoardManufacturer", "Intel Corporation");
            TestRegistry.SetMachineValue(BiosKey, "SystemProductName", "Desktop Board");
            TestRegistry.SetMachineValue(BiosKey, "SystemManufacturer", "Contoso");
            TestRegistry.SetMachineValue(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\0000", "DriverDesc", "Intel(R) HD Graphics");
            TestRegistry.SetMachineValue(RegistryInterface.SbaRegistryKeyPath, "ResellerId", "R-42");
            // USER_GEOID supplies the Country entry asserted below.
            Environment.SetEnvironmentVariable("USER_GEOID", "244");

            JObject withReseller = PostAndReadEvent(TangoCreekUtil.EulaAcceptanceEvent);
            // A ResellerId that is only a space counts as none, so the second event has no
            // ResellerId entry.
            TestRegistry.SetMachineValue(RegistryInterface.SbaRegistryKeyPath, "ResellerId", " ");
            JObject withoutReseller = PostAndReadEvent(TangoCreekUtil.EulaAcceptanceEvent);

            Assert.Equal("EULA_ACCEPTED", (string)withReseller["eventName"]);
            Assert.Equal(TestRegistry.DeviceId, (string)withReseller["sessionId"]);
            Dictionary<string, string> context = ContextData(withReseller);
            Assert.Equal(Environment.OSVersion.Version + " Professional", context["OsVersion"]);
            Assert.Equal("244", context["Country"]);
            Assert.Equal(Environment.Is64BitOperatingSystem ? "64" : "32", context["OsArchitecture"]);
            Assert.Equal("Intel(R) Core(TM) i5-3470 CPU", context["Processor Name"]);
            Assert.Equal("DQ77MK", context["Board Name"]);
            Assert.Equal("Intel Corporation", context["Board Manufacturer"]);
            Assert.Equal("Desktop Board", context["Product Name"]);
            Assert.Equal("Contoso", context["Product Vendor"]);
            Assert.Equal("Intel(R) HD Graphics", context["Video Controller Name"]);
            Assert.Equal("R-42", context["ResellerId"]);
            Assert.False(ContextData(withoutReseller).ContainsKey("ResellerId"));
        }

        [Fact]
        public void ConfigurationNotificationEventPostsOnlyTheOsAndCountry()
        {
            // With USER_GEOID unset, the Country entry falls back to "-1".
            Environment.SetEnvironmentVariable("USER_GEOID", null);

            JObject request = PostAndReadEvent(TangoCreekUtil.ConfigurationNotificationEvent);

            Assert.Equal("SBA_REGISTRATION", (string)request["eventName"]);
            Assert.Equal(TestRegistry.DeviceId, (string)request["sessionId"]);
            // The registration event carries exactly these three entries in this order and no
            // hardware details.
            Assert.Equal(new[] { "OsVersion", "Country", "OsArchitecture" }, ContextData(request).Keys);
            Assert.Equal("-1", ContextData(request)["Country"]);
        }

        [Fact]
        public void EventsAreNotSentWithoutADeviceId()
        {
            TestRegistry.SetMachineValue(RegistryInterface.SbaRegistryKeyPath, "SBAdeviceId", null);
            // Forgets the cached device id, as a process that has not read it yet would have none.
            typeof(TangoCreekUtil).GetField("_deviceId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            // Without a device id in the registry or the cache, both events return Error.
            Assert.Equal((int)TangoCreekBaseClass.CommandStatus.Error, TangoCreekUtil.EulaAcceptanceEvent());
            Assert.Equal((int)TangoCreekBaseClass.CommandStatus.Error, TangoCreekUtil.ConfigurationNotificationEvent());
        }

        /// <summary>
        /// Posts an event, which must succeed, and returns the one body the gateway logged for it
        /// under this device's events path.
        /// </summary>
        private static JObject PostAndReadEvent(Func<int> postEvent)
        {
            // A missing log counts as length 0, so the whole file is read after the first post.
            long logged = File.Exists(EventLog) ? new FileInfo(EventLog).Length : 0;

            Assert.Equal((int)TangoCreekBaseClass.CommandStatus.OK, postEvent());

            string[] lines;
            using (FileStream log = File.OpenRead(EventLog))
            {
                log.Seek(logged, SeekOrigin.Begin);
                lines = new StreamReader(log).ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
            // Exactly one line must have been appended, so a second request or none fails the
            // test.
            string line = Assert.Single(lines);
            // Each log line is the request path with its query, a space, then the JSON body.
            string path = "/datacollection/v1/" + TestRegistry.DeviceId + "/events?domainid=00000000-0000-0000-0000-000000000001";
            Assert.StartsWith(path + " ", line);
            return JObject.Parse(line.Substring(path.Length + 1));
        }

        private static Dictionary<string, string> ContextData(JObject request)
        {
            // contextData is an array of objects with key and value; a repeated key would make
            // ToDictionary throw.
            return request["contextData"].ToDictionary(pair => (string)pair["key"], pair => (string)pair["value"]);
        }
    }
}
