/*
 * Tests the running service end to end through the shared fixture. They cover system info, device
 * modes, busy status, CORS, argument parsing, the notification hub and the API description. The
 * service and its simulated instrument are shared, so each test that depends on devices or timing
 * first resets the simulation with Simulate.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static Brimerel.Xcalibur.Service.Host.Tests.ServiceFixture;

namespace Brimerel.Xcalibur.Service.Host.Tests
{
    [Collection("service")]
    public class SystemTests
    {
        private readonly ServiceFixture _service;

        public SystemTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task HealthCheckAnswersTrue()
        {
            Assert.True((bool) await _service.Get("api/system/healthCheck"));
        }

        [Fact]
        public async Task StatusIsBusyWhileSamplesWaitForAcquisition()
        {
            // Steps of 5 seconds keep the two samples waiting long enough for the busy state to be
            // seen.
            await _service.Simulate("StepTime=5000");
            var jobId = await _service.Submit("Busy", "S1", "S2");
            // Busy is polled on system status, then confirmed on the acquisition status endpoint.
            await UntilBusyIs(true);
            Assert.True((bool) (await _service.Get("api/system/acquisition/status"))["isBusy"]);

            // Deleting the job removes its waiting samples, and the service should then become
            // idle.
            Assert.True((bool) await _service.Get($"api/workflow/delete?jobId={jobId}"));
            await UntilBusyIs(false);
            Assert.False((bool) (await _service.Get("api/system/acquisition/status"))["isBusy"]);
        }

        [Fact]
        public async Task DevicesComeFromTheSimulationAndKeepTheModesSet()
        {
            await _service.Simulate("Devices=MS&Devices=LC");
            var info = await _service.Get("api/system");
            Assert.True((bool) info["isSimulationEnabled"]);
            Assert.Equal(new[] { "MS", "LC" }, info["devices"].Select(d => (string) d["name"]));

            // First sets every device Off, then turns only LC On. MS stays at 0 (Off) and LC
            // reports 2 (On), in the order the devices were simulated.
            await _service.Post("api/system/devices/operatingMode?mode=Off");
            await _service.Post("api/system/devices/LC/operatingMode?mode=On");
            var devices = await _service.Get("api/system/devices/status");
            Assert.Equal(new[] { 0, 2 }, devices.Select(d => (int) d["operatingMode"]));
        }

        [Fact]
        public async Task SimulationTakesItsOptionsFromAJsonBody()
        {
            // The same endpoint also binds its options from a JSON body instead of the query
            // string.
            await _service.Post("api/system/simulate", new { Devices = new[] { "UV" }, StepTime = 100 });
            Assert.Equal(new[] { "UV" }, (await _service.Get("api/system"))["devices"].Select(d => (string) d["name"]));
        }

        [Fact]
        public async Task OnlyPagesServedFromLoopbackMayCallTheService()
        {
            foreach (var (origin, isAllowed) in new[] { ("http://localhost:4200", true), ("http://pages.example", false) })
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "api/system/healthCheck");
                request.Headers.Add("Origin", origin);
                var response = await _service.Client.SendAsync(request);
                // The header is present only when the service allows the origin, so a loopback dev
                // page gets it and the other origin does not.
                Assert.Equal(isAllowed, response.Headers.Contains("Access-Control-Allow-Origin"));
            }
        }

        [Fact]
        public void ConsoleSwitchIsNotTakenFromLogToConsole()
        {
            var args = new[] { "--console", "--LogToConsole" };
            // args is rewritten in place. With --console present, both switches are removed and
            // standalone mode is set.
            Program.ParseArgsForStandalone(ref args, out var isStandalone, out _);
            Assert.True(isStandalone);
            Assert.Empty(args);

            args = new[] { "--LogToConsole" };
            // --LogToConsole alone must not count as the console switch.
            Program.ParseArgsForStandalone(ref args, out isStandalone, out _);
            Assert.False(isStandalone);
        }

        [Fact]
        public async Task UnknownDeviceIsABadRequest()
        {
            await _service.Simulate("Devices=MS");
            // PostResponse is used because Post would assert a 200 before the status could be
            // checked.
            var response = await _service.PostResponse("api/system/devices/Nope/operatingMode?mode=On");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task HubRelaysDeviceStatusChanges()
        {
            await _service.Simulate("Devices=MS");
            await using var hub = await _service.Hub();
            // The listener is set up before the mode change, so the event it raises cannot be
            // missed.
            var changed = Next(hub, "OnDeviceSystemStatusChangedEvent");
            await _service.Post("api/system/devices/MS/operatingMode?mode=On");
            var status = (await changed).GetProperty("status");
            Assert.Equal("MS", status.GetProperty("name").GetString());
            // 2 is the On mode, matching the numeric value seen in the device status test.
            Assert.Equal(2, status.GetProperty("operatingMode").GetInt32());
        }

        [Fact]
        public async Task SwaggerDescribesTheApi()
        {
            // The swagger document must list the health check route.
            var document = await _service.Client.GetStringAsync("swagger/v1/swagger.json");
            Assert.Contains("/api/system/healthCheck", document);
        }

        private Task UntilBusyIs(bool isBusy) =>
            Until(async () => (bool) (await _service.Get("api/system/status"))["isBusyAcquiring"] == isBusy);
    }
}
