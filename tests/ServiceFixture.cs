/*
 * Runs the service host in memory for the tests, with simulation switched on, a fresh temporary
 * methods folder, and a small HTTP listener on a free loopback port that serves files from the
 * method-server folder. The constructor starts that listener first, because the service's
 * configuration points at the listener's URL. Tests call the service through the helpers here: Get
 * and Post assert a 200 and parse the body, and Until polls a condition. Hub and Next listen for
 * notifications on the hub. A single instance is shared by every test class in the "service"
 * collection, so state set by one test stays for the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Brimerel.Xcalibur.Service.Host;

namespace Brimerel.Xcalibur.Service.Host.Tests
{
    /// <summary>
    /// xUnit builds one ServiceFixture for every class marked [Collection("service")] and disposes
    /// it after the last of them. Tests in one collection do not run in parallel.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// The service as Program builds it, with simulation on, its methods in a folder of its own
    /// and the stub method server's files served on loopback.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public static readonly string MethodServerFolder = Path.Combine(AppContext.BaseDirectory, "method-server");

        /// <summary>
        /// Stands in for the method server. It answers only from files in MethodServerFolder.
        /// </summary>
        private readonly HttpListener _methodServer = new HttpListener();

        public ServiceFixture()
        {
            // Binding to port 0 lets the OS pick a free port. The listener is stopped at once, so
            // the HttpListener can take that port number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            _methodServer.Prefixes.Add($"http://127.0.0.1:{port}/");
            StartMethodServer();

            // Set before the host is built, so Program reads the variable when it configures
            // itself.
            Environment.SetEnvironmentVariable("XCALSVC_SIMULATION_ENABLED", "true");
            // The in-memory settings are added after Program's own configuration, so they override
            // the folder and URL it would otherwise use.
            var settings = new Dictionary<string, string>
            {
                ["Methods:Folder"] = Directory.CreateTempSubdirectory("xcalservice-methods").FullName,
                ["MethodServer:Url"] = $"http://127.0.0.1:{port}/"
            };
            Server = new TestServer(Program.CreateWebHostBuilder(new string[0])
                .ConfigureAppConfiguration(config => config.AddInMemoryCollection(settings)));
            Client = Server.CreateClient();
        }

        public TestServer Server { get; }

        public HttpClient Client { get; }

        public void StartMethodServer()
        {
            _methodServer.Start();
            // The loop runs in the background for the fixture's lifetime and handles one request
            // at a time.
            Task.Run(async () =>
            {
                while (_methodServer.IsListening)
                {
                    var context = await _methodServer.GetContextAsync();
                    // Only the last path segment is used, so a request for /a/b/m.meth reads
                    // MethodServerFolder/m.meth.
                    var file = Path.Combine(MethodServerFolder, Path.GetFileName(context.Request.Url.AbsolutePath));
                    try
                    {
                        if (File.Exists(file))
                        {
                            await context.Response.OutputStream.WriteAsync(await File.ReadAllBytesAsync(file));
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }

                        context.Response.Close();
                    }
                    catch (HttpListenerException)
                    {
                        // The service cancelled the download; go on serving.
                    }
                }
            });
        }

        /// <summary>
        /// Lets a test take the method server away, for example to see how the service reacts when
        /// it cannot be reached.
        /// </summary>
        public void StopMethodServer() => _methodServer.Stop();

        public async Task<JToken> Get(string url)
        {
            return await Read(await Client.GetAsync(url));
        }

        public async Task<JToken> Post(string url, object body = null)
        {
            return await Read(await PostResponse(url, body));
        }

        public Task<HttpResponseMessage> PostResponse(string url, object body = null) =>
            Client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));

        /// <summary>
        /// The error id of a 400 answer.
        /// </summary>
        public static async Task<int> ErrorId(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            return JObject.Parse(await response.Content.ReadAsStringAsync()).Value<int>("errorId");
        }

        /// <summary>
        /// Sets the simulated instrument: no error and a short step unless the query says otherwise.
        /// </summary>
        public Task Simulate(string query) => Post("api/system/simulate?" + query + "&StepTime=100");

        public async Task<string> Submit(string name, params string[] samples)
        {
            // The workflow answers with the new job id as plain text, which Read turns into a
            // string value.
            return (string) await Post("api/workflow/acquireX", new
            {
                Workflow = "AcquireX",
                AcqXExperiment = new
                {
                    ExperimentClass = "Brimerel.Xcalibur.Common.Models.Experiment.AcqXExperiment",
                    Name = name,
                    Samples = samples
                }
            });
        }

        public async Task<JToken> Job(string jobId) =>
            (await Post("api/workflow/getCurrentJobs")).FirstOrDefault(j => (string) j["id"] == jobId);

        /// <summary>
        /// The job's one sequence, with its samples, once the job's workflow has queued it.
        /// </summary>
        public async Task<JToken> Sequence(string jobId)
        {
            JToken sequence = null;
            // The lambda stores each poll's match in the captured local, so the sequence found by
            // the last, successful poll is returned. SingleOrDefault throws if the job has more
            // than one sequence.
            await Until(async () => (sequence = (await Post("api/queue/sequences/details"))
                .SingleOrDefault(s => (string) s["jobId"] == jobId)) != null);
            return sequence;
        }

        public static async Task Until(Func<Task<bool>> condition)
        {
            // Polls every 50 ms and fails once about 15 seconds have been spent waiting. The
            // condition is checked with wait at 0, 50, …, 15000, and a false result at 15000 fails
            // the assertion.
            for (var wait = 0; !await condition(); wait += 50)
            {
                Assert.True(wait < 15000, "the condition did not come true in time");
                await Task.Delay(50);
            }
        }

        public Task UntilJobIs(string jobId, string status) =>
            Until(async () => (string) (await Job(jobId))["status"] == status);

        public async Task<HubConnection> Hub()
        {
            var hub = new HubConnectionBuilder().WithUrl(new Uri(Server.BaseAddress, "notificationHub"), options =>
            {
                // Requests go through the TestServer's in-memory handler, since no real socket
                // exists. Long polling needs only ordinary HTTP requests, which that handler can
                // carry.
                options.HttpMessageHandlerFactory = _ => Server.CreateHandler();
                options.Transports = HttpTransportType.LongPolling;
            }).Build();
            await hub.StartAsync();
            return hub;
        }

        /// <summary>
        /// The first message of the method that the hub sends from now on that fits the filter.
        /// </summary>
        public static Task<JsonElement> Next(HubConnection hub, string method, Func<JsonElement, bool> filter = null)
        {
            // Continuations run asynchronously, so the awaiting test does not run inside the hub's
            // receive callback.
            var received = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The handler stays registered after it fires, but TrySetResult ignores every later
            // message. Call Next before the action that triggers the message, or the message can
            // be missed.
            hub.On<JsonElement>(method, args =>
            {
                if (filter == null || filter(args))
                {
                    received.TrySetResult(args);
                }
            });
            // Throws a TimeoutException if no matching message arrives within 15 seconds.
            return received.Task.WaitAsync(TimeSpan.FromSeconds(15));
        }

        /// <summary>
        /// The value of a 200 answer; a string comes as plain text.
        /// </summary>
        private static async Task<JToken> Read(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var text = await response.Content.ReadAsStringAsync();
            // A text/plain body becomes a string value, even if it looks like JSON. An empty JSON
            // body yields null, and anything else is parsed.
            return response.Content.Headers.ContentType?.MediaType == "text/plain" ? new JValue(text)
                : text.Length == 0 ? null : JToken.Parse(text);
        }

        public void Dispose()
        {
            Client.Dispose();
            Server.Dispose();
            _methodServer.Close();
        }
    }
}
