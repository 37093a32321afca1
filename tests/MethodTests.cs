/*
 * Exercises the card method endpoints of the shared service: finding templates for the inserted
 * cards, downloading and installing them from the method server or from a zip, validating methods,
 * and equilibrating with them. The private helpers at the end run a full download session and poll
 * its status. Several tests install templates first, so the validation and equilibration calls
 * find the methods for the card type.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Brimerel.Xcalibur.Service.Host.Tests.ServiceFixture;

namespace Brimerel.Xcalibur.Service.Host.Tests
{
    [Collection("service")]
    public class MethodTests
    {
        private readonly ServiceFixture _service;

        public MethodTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task DetectedTemplatesAreTheLatestOfEachInsertedCard()
        {
            await _service.Simulate("Cards[Left]=NanoFlow&Cards[Right]=MicroFlow");
            // Detection maps each slot to the latest template for its card type: version 2 for the
            // NanoFlow card and the MicroFlow Standard template for the MicroFlow card.
            var detected = await _service.Get("api/ghcard/method/download/templates/latest/detected");
            Assert.Equal(2, (int) detected["Left"]["version"]);
            Assert.Equal("MicroFlow Standard", (string) detected["Right"]["name"]);
        }

        [Fact]
        public async Task DownloadSessionInstallsTheTemplates()
        {
            await _service.Simulate("Cards[Left]=NanoFlow&Cards[Right]=MicroFlow");
            await using var hub = await _service.Hub();
            // Both hub waits exist before the session starts, so neither event can be missed.
            var progress = Next(hub, "OnDownloadSessionProgressEvent");
            var completed = Next(hub, "OnDownloadSessionCompletedEvent");

            var sessionId = await StartDownload();
            Assert.Equal(sessionId, (await progress).GetProperty("sessionId").GetString());
            Assert.Equal(sessionId, (await completed).GetProperty("sessionId").GetString());
            var status = await _service.Get("api/ghcard/method/download/status");
            // Completed counts the installed templates: 2 here, one for each card.
            Assert.Equal(("Completed", 2), ((string) status["state"], (int) status["completed"]));

            // Filtering the tree by NanoFlow returns only that card type's key under methods.
            var tree = await _service.Post("api/ghcard/method/methodtree", new { CardTypes = new[] { "NanoFlow" } });
            Assert.Equal(new[] { "NanoFlow" }, ((JObject) tree["methods"]).Properties().Select(p => p.Name));
            var defaultMethod = await _service.Post("api/ghcard/method/defaultmethod", new { CardType = "NanoFlow" });
            // After installing, the NanoFlow default is NanoFlow Standard at version 2.
            Assert.Equal(("NanoFlow Standard", 2), ((string) defaultMethod["method"], (int) defaultMethod["version"]));
        }

        [Fact]
        public async Task DefaultMethodsAreValidWhenAllAreInstalled()
        {
            await _service.Simulate("Cards[Left]=NanoFlow");
            await InstallFromServer();
            // An installed name is valid; a list with an unknown name names it under
            // invalidMethods, and an empty list is not valid.
            Assert.True((bool) (await _service.Post("api/ghcard/method/validation", new[] { "NanoFlow Standard" }))["isValid"]);
            var invalid = await _service.Post("api/ghcard/method/validation", new[] { "NanoFlow Standard", "Nope" });
            Assert.Equal(new[] { "Nope" }, invalid["invalidMethods"].Select(m => (string) m));
            Assert.False((bool) (await _service.Post("api/ghcard/method/validation", new string[0]))["isValid"]);
        }

        [Fact]
        public async Task UnreachableServerAnswersErrorId1501()
        {
            // The server is started again in finally, so later tests in the collection find it
            // running even when the assertion fails.
            _service.StopMethodServer();
            try
            {
                var response = await _service.Client.GetAsync("api/ghcard/method/download/templates/latest/detected");
                Assert.Equal(1501, await ErrorId(response));
            }
            finally
            {
                _service.StartMethodServer();
            }
        }

        [Fact]
        public async Task DemoFailureLeavesTheRestForRetry()
        {
            await _service.Simulate("Cards[Left]=NanoFlow&Cards[Right]=MicroFlow");
            // After this demo call the session ends in Error with 1 of the two templates
            // completed.
            await _service.Get("api/ghcard/method/download/demo?demo=2");
            var sessionId = await StartDownload();
            await UntilDownloadIs("Error");
            Assert.Equal(1, (int) (await _service.Get("api/ghcard/method/download/status"))["completed"]);

            // Retrying the same session finishes it; retrying an unknown session id answers error
            // id 1500.
            await _service.Get($"api/ghcard/method/download/retry?sessionId={sessionId}");
            await UntilDownloadIs("Completed");
            Assert.Equal(1500, await ErrorId(await _service.Client.GetAsync("api/ghcard/method/download/retry?sessionId=nope")));
        }

        [Fact]
        public async Task CancelledSessionSendsCancelled()
        {
            await _service.Simulate("Cards[Left]=NanoFlow");
            await using var hub = await _service.Hub();
            var cancelled = Next(hub, "OnDownloadSessionCancelledEvent");
            var sessionId = await StartDownload();
            // Cancel right after start: the cancelled event carries the session id and the status
            // state becomes Cancelled.
            await _service.Get($"api/ghcard/method/download/cancel?sessionId={sessionId}");
            Assert.Equal(sessionId, (await cancelled).GetProperty("sessionId").GetString());
            Assert.Equal("Cancelled", (string) (await _service.Get("api/ghcard/method/download/status"))["state"]);
        }

        [Fact]
        public async Task ManualUpdateInstallsTemplatesFromAZip()
        {
            // Builds the zip on disk: index.json lists one template for card type ZipFlow at
            // version 3 and names its method file, then the folder is zipped next to itself.
            var folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "index.json"),
                "[{\"Name\":\"Zip Method\",\"CardType\":\"ZipFlow\",\"Version\":3,\"File\":\"zip.meth\"}]");
            File.WriteAllText(Path.Combine(folder, "zip.meth"), "Method=Zip Method");
            var zip = folder + ".zip";
            ZipFile.CreateFromDirectory(folder, zip);
            await _service.Simulate("Cards[Left]=ZipFlow");

            // The zip's path goes in the query, and matching pairs the Left slot's ZipFlow card
            // with Zip Method.
            var matched = await _service.Get($"api/ghcard/method/download/manual/templates/latest/detected?zipFileName={zip}");
            Assert.Equal("Zip Method", (string) matched["Left"]["name"]);
            // Starting the manual update with the matched pairs installs the template, so the
            // ZipFlow default becomes Zip Method version 3.
            await _service.Post("api/ghcard/method/download/manual/Start", new { SelectedPairs = matched });
            var defaultMethod = await _service.Post("api/ghcard/method/defaultmethod", new { CardType = "ZipFlow" });
            Assert.Equal(("Zip Method", 3), ((string) defaultMethod["method"], (int) defaultMethod["version"]));
        }

        [Fact]
        public async Task MissingZipAnswersErrorId1502()
        {
            // A zip path that does not exist answers error id 1502.
            var response = await _service.Client.GetAsync("api/ghcard/method/download/manual/templates/latest/detected?zipFileName=/nonexistent.zip");
            Assert.Equal(1502, await ErrorId(response));
        }

        [Fact]
        public async Task EquilibrationWithAnInstalledMethodCompletes()
        {
            await _service.Simulate("Cards[Left]=NanoFlow");
            await InstallFromServer();
            await using var hub = await _service.Hub();
            var completed = Next(hub, "OnGhEquilibrateRequestCompleted");
            // The method name travels in the query for validation, start and the completed event
            // alike.
            var valid = await _service.Post("api/ghcard/equilibrate/Left/method/validation?method=NanoFlow Standard");
            Assert.True((bool) valid["isValid"]);

            Assert.True((bool) await _service.Post("api/ghcard/equilibrate/Left/start?method=NanoFlow Standard"));
            Assert.Equal("NanoFlow Standard", (await completed).GetProperty("method").GetString());
            // By now the equilibration has finished and its entry is gone, so stop answers false.
            Assert.False((bool) await _service.Post("api/ghcard/equilibrate/Left/stop"));
        }

        [Fact]
        public async Task EquilibrationWithAMethodNotInstalledAnswersErrorId1503()
        {
            await _service.Simulate("Cards[Left]=NanoFlow");
            // A method that is not installed fails validation, and starting with it answers error
            // id 1503.
            Assert.False((bool) (await _service.Post("api/ghcard/equilibrate/Left/method/validation?method=Nope"))["isValid"]);
            Assert.Equal(1503, await ErrorId(await _service.PostResponse("api/ghcard/equilibrate/Left/start?method=Nope")));
        }

        [Fact]
        public async Task StopEndsARunningEquilibrationOnly()
        {
            // A large StepTime keeps the equilibration running: the first stop cancels it and the
            // second finds nothing left to stop.
            await _service.Simulate("Cards[Left]=NanoFlow&StepTime=5000");
            await InstallFromServer();
            Assert.True((bool) await _service.Post("api/ghcard/equilibrate/Left/start?method=NanoFlow Standard"));
            Assert.True((bool) await _service.Post("api/ghcard/equilibrate/Left/stop"));
            Assert.False((bool) await _service.Post("api/ghcard/equilibrate/Left/stop"));
        }

        /// <summary>
        /// Starts a download session for every detected slot and template pair and returns the
        /// session id from the start call.
        /// </summary>
        private async Task<string> StartDownload()
        {
            var detected = await _service.Get("api/ghcard/method/download/templates/latest/detected");
            return (string) await _service.Post("api/ghcard/method/download/start", new { SelectedPairs = detected });
        }

        /// <summary>
        /// Downloads all detected templates and waits until the session is Completed, so their
        /// methods exist for validation and equilibration.
        /// </summary>
        private async Task InstallFromServer()
        {
            await StartDownload();
            await UntilDownloadIs("Completed");
        }

        /// <summary>
        /// Polls the download status until its state equals the given one.
        /// </summary>
        private Task UntilDownloadIs(string state) =>
            Until(async () => (string) (await _service.Get("api/ghcard/method/download/status"))["state"] == state);
    }
}
