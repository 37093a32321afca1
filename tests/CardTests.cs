/*
 * Drives the card endpoints of the running service through the shared fixture. Each test first
 * sets the simulated instrument with a query string of options, then calls the HTTP API. Where
 * events matter, the hub message tasks are created before the request that triggers them.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using static Brimerel.Xcalibur.Service.Host.Tests.ServiceFixture;

namespace Brimerel.Xcalibur.Service.Host.Tests
{
    /// <summary>
    /// Tests in the "service" collection share one fixture and do not run in parallel with each
    /// other, which matters because each one resets the shared instrument state.
    /// </summary>
    [Collection("service")]
    public class CardTests
    {
        private readonly ServiceFixture _service;

        public CardTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task CardsComeFromTheSimulationAtOnce()
        {
            // The empty value makes Right a known but empty slot; the second Simulate below
            // changes the answers directly, since cards are read on each request.
            await _service.Simulate("Cards[Left]=NanoFlow&Cards[Right]=");
            var status = await _service.Get("api/ghcard/status");
            Assert.Equal((true, false), ((bool) status["Left"]["isCardInserted"], (bool) status["Right"]["isCardInserted"]));
            Assert.False((bool) (await _service.Get("api/ghcard/status/Right"))["isCardInserted"]);
            Assert.Equal("NanoFlow", (string) (await _service.Get("api/ghcard/details/Left"))["cardType"]);
            Assert.Equal(new[] { "Left", "Right" }, (await _service.Get("api/ghcard/configuration"))["cardLocations"].Select(l => (string) l));
            Assert.True((bool) await _service.Get("api/ghcard/anyInserted"));

            await _service.Simulate("Cards[Left]=&Cards[Right]=MicroFlow");
            Assert.Equal("MicroFlow", (string) (await _service.Get("api/ghcard/details"))["Right"]["cardType"]);
            Assert.True((bool) (await _service.Get("api/ghcard/status/Right"))["isCardInserted"]);
        }

        [Fact]
        public async Task UnknownCardIsABadRequest()
        {
            await _service.Simulate("Cards[Left]=NanoFlow");
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Client.GetAsync("api/ghcard/status/Nope")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Client.GetAsync("api/ghcard/details/Nope")).StatusCode);
        }

        [Fact]
        public async Task OptimizationEndsWithTheCardOptimized()
        {
            await _service.Simulate("Cards[Left]=NanoFlow");
            await using var hub = await _service.Hub();
            // Both waits exist before the start request, so neither event can be missed.
            var step = Next(hub, "OnGhCardOptimizeStatusChanged");
            var completed = Next(hub, "OnGhCardOptimizeCompleted");

            Assert.True((bool) await _service.Post("api/ghcard/emitter/optimization/Left/start", new { Iterations = 2 }));
            // A second start while the first run is still registered is refused.
            Assert.False((bool) await _service.Post("api/ghcard/emitter/optimization/Left/start", new { Iterations = 2 }));
            // The iterations field carries the requested total, 2, not the step number.
            Assert.Equal(2, (await step).GetProperty("iterations").GetInt32());
            Assert.Equal("Left", (await completed).GetProperty("location").GetString());
            Assert.True((bool) (await _service.Get("api/ghcard/status/Left"))["isOptimized"]);
        }

        [Fact]
        public async Task OptimizationOfAnEmptySlotIsRefused()
        {
            // An empty slot is a known card, so start answers false rather than a bad request.
            await _service.Simulate("Cards[Left]=");
            Assert.False((bool) await _service.Post("api/ghcard/emitter/optimization/Left/start", new { Iterations = 1 }));
        }

        [Fact]
        public async Task OptimizationFailsWhileTheMsReportsAnError()
        {
            // A nonzero MS error id makes the optimization fail at its end with that same id.
            await _service.Simulate("Cards[Right]=MicroFlow&MsErrorId=7");
            await using var hub = await _service.Hub();
            var failure = Next(hub, "OnGhCardFailure");

            Assert.True((bool) await _service.Post("api/ghcard/emitter/optimization/Right/start", new { Iterations = 1 }));
            Assert.Equal(7, (await failure).GetProperty("errorId").GetInt32());
            Assert.False((bool) (await _service.Get("api/ghcard/status/Right"))["isOptimized"]);
        }

        [Fact]
        public async Task CancelStopsARunningOptimizationOnly()
        {
            await _service.Simulate("Cards[Left]=NanoFlow");
            // With nothing running, cancel answers false.
            Assert.False((bool) await _service.Get("api/ghcard/emitter/optimization/Left/cancel"));
            // Fifty iterations keep the run registered long enough for the cancel below to find
            // it.
            Assert.True((bool) await _service.Post("api/ghcard/emitter/optimization/Left/start", new { Iterations = 50 }));
            Assert.True((bool) await _service.Get("api/ghcard/emitter/optimization/Left/cancel"));
            // The start cleared the flag and the cancelled run never set it again.
            Assert.False((bool) (await _service.Get("api/ghcard/status/Left"))["isOptimized"]);
        }
    }
}
