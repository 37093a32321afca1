/*
 * Fetches the server's template index, lets the caller choose templates, then downloads and
 * installs them in the background while publishing progress, completion, error or cancellation
 * events. Only the last started session is kept in _last. Cancel and Retry find it by id, and
 * starting a new session makes older ids unknown. Run drains the session's queue one template at a
 * time and removes a template only after it is installed, so a failed session can be retried from
 * where it stopped. A demo number set beforehand makes one template of the next session fail once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Brimerel.Xcalibur.Common.Models.Exceptions;
using Brimerel.Xcalibur.Common.Models.GhMethodDownload.Events;
using Brimerel.Xcalibur.Common.Models.GhMethodDownload.Model;
using Brimerel.Xcalibur.Service.DataAccess;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.GatesheadMethod
{
    /// <summary>
    /// Downloads method templates from the method server at MethodServer:Url, which serves
    /// index.json, the list of its templates, and the method files.
    /// </summary>
    public class MethodDownloadSession : IMethodDownloadSession
    {
        /// <summary>
        /// Relative paths such as index.json and the template files resolve against the configured
        /// MethodServer:Url.
        /// </summary>
        private readonly HttpClient _client;
        private readonly InstrumentMethodProvider _methodProvider;
        private readonly MethodStore _methodStore;
        private readonly ISubjectWrapper<GhMethodDownloadSessionEventArgsBase> _events;
        /// <summary>
        /// The next StartDownloadSession takes and clears this value, so a demo setting applies to
        /// one session only.
        /// </summary>
        private int _demoScenario;
        /// <summary>
        /// Null until the first session starts, and until then GetStatus returns null.
        /// </summary>
        private Session _last;

        public MethodDownloadSession(IConfiguration configuration, InstrumentMethodProvider methodProvider,
            MethodStore methodStore, ISubjectWrapper<GhMethodDownloadSessionEventArgsBase> events)
        {
            _client = new HttpClient { BaseAddress = new Uri(configuration["MethodServer:Url"]) };
            _methodProvider = methodProvider;
            _methodStore = methodStore;
            _events = events;
        }

        public async Task<Dictionary<string, GhMatchedMethodTemplate>> GetDetectedMatchedLatestTemplate()
        {
            var index = await _client.GetStringAsync("index.json");
            return _methodProvider.MatchLatestTemplates(JsonConvert.DeserializeObject<List<GhMatchedMethodTemplate>>(index));
        }

        public Task<string> StartDownloadSession(Dictionary<string, GhMatchedMethodTemplate> selectedPairs)
        {
            // Interlocked.Exchange reads the demo number and resets it to 0 in one step; Total is
            // the number of selected pairs.
            var session = new Session
            {
                Status = new GhMethodDownloadSessionStatus
                    { SessionId = Guid.NewGuid().ToString(), Total = selectedPairs.Count },
                Remaining = new Queue<GhMatchedMethodTemplate>(selectedPairs.Values),
                FailingTemplate = Interlocked.Exchange(ref _demoScenario, 0)
            };
            _last = session;
            // Run is not awaited, so the id is returned while the downloads continue.
            Run(session);
            return Task.FromResult(session.Status.SessionId);
        }

        public Task<GhMethodDownloadSessionStatus> GetStatus() => Task.FromResult(_last?.Status);

        public Task CancelDownloadSession(string sessionId)
        {
            var session = Find(sessionId);
            // This lock pairs with Run's check before it sets Completed, so a cancel that takes
            // the lock first leaves the state Cancelled and no Completed event is sent.
            lock (session)
            {
                session.Cancellation.Cancel();
                session.Status.State = "Cancelled";
            }

            _events.Publish(new GhMethodDownloadSessionCancelledEventArgs { SessionId = sessionId });
            return Task.CompletedTask;
        }

        public Task RetryDownloadSession(string sessionId)
        {
            // Run takes a fresh token source and sets the state back to Running with no error; the
            // queue still holds the failed template at its head.
            Run(Find(sessionId));
            return Task.CompletedTask;
        }

        public Task SetDemoScenario(int demo)
        {
            _demoScenario = demo;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the last session's id matches; any other id throws an XcsIdException.
        /// </summary>
        private Session Find(string sessionId) => _last?.Status.SessionId == sessionId
            ? _last
            : throw new XcsIdException((int) ErrorIdEnum.UnknownError, $"Unknown download session {sessionId}", null);

        /// <summary>
        /// Downloads and installs the session's remaining templates in the background. A failure
        /// keeps the failed template and the ones after it for a retry.
        /// </summary>
        private void Run(Session session)
        {
            var status = session.Status;
            // Each run gets its own token source, so a retry after a cancel is not cancelled at
            // once.
            var cancellation = session.Cancellation = new CancellationTokenSource();
            status.State = "Running";
            status.Error = null;
            Task.Run(async () =>
            {
                try
                {
                    while (session.Remaining.Any())
                    {
                        var template = session.Remaining.Peek();
                        // Completed + 1 is the position of the template about to load. With
                        // FailingTemplate 2, the first template installs, Completed becomes 1, and
                        // the second throws. Clearing the value first lets a retry pass.
                        if (status.Completed + 1 == session.FailingTemplate)
                        {
                            session.FailingTemplate = 0;
                            throw new HttpRequestException($"Demo scenario: the server failed to send {template.File}");
                        }

                        var content = await _client.GetByteArrayAsync(template.File, cancellation.Token);
                        // A cancel that arrives just as a download finishes still stops the
                        // install.
                        cancellation.Token.ThrowIfCancellationRequested();
                        _methodStore.Install(template, content);
                        // The template is dequeued only after Install, so a failed template stays
                        // first for a retry; Completed keeps counting across retries.
                        session.Remaining.Dequeue();
                        status.Completed++;
                        _events.Publish(new GhMethodDownloadSessionProgressEventArgs
                            { SessionId = status.SessionId, Completed = status.Completed, Total = status.Total });
                    }

                    lock (session)
                    {
                        if (cancellation.IsCancellationRequested)
                        {
                            return;
                        }

                        status.State = "Completed";
                    }

                    _events.Publish(new GhMethodDownloadSessionCompletedEventArgs { SessionId = status.SessionId });
                }
                catch (Exception) when (cancellation.IsCancellationRequested)
                {
                }
                catch (Exception e)
                {
                    // The failed template stays in the queue, and RetryDownloadSession resumes
                    // from it.
                    status.State = "Error";
                    status.Error = e.Message;
                    _events.Publish(new GhMethodDownloadSessionErrorEventArgs
                        { SessionId = status.SessionId, Message = e.Message });
                }
            });
        }

        private class Session
        {
            public GhMethodDownloadSessionStatus Status { get; set; }

            public Queue<GhMatchedMethodTemplate> Remaining { get; set; }

            /// <summary>
            /// The number of the template that fails once, as a server error would; 0 for none.
            /// </summary>
            public int FailingTemplate { get; set; }

            /// <summary>
            /// Each Run replaces this with a new source.
            /// </summary>
            public CancellationTokenSource Cancellation { get; set; }
        }
    }
}
