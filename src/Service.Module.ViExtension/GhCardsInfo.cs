/*
 * Tracks the instrument's cards and runs emitter optimization and method equilibration on them as
 * background tasks. Card slots and types are read from the global instrument data on each call,
 * while optimized flags and running work live in concurrent dictionaries keyed by card location.
 * Start methods hand a delegate to Run, which registers one task of each kind per card. That task
 * reports its progress and outcome through the shared card event stream, and the cancel methods
 * drop the registration and signal its token.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Exceptions;
using Brimerel.Xcalibur.Common.Models.GatesheadConfiguration;
using Brimerel.Xcalibur.Common.Models.GhCard;
using Brimerel.Xcalibur.Common.Models.GhCard.Events;
using Brimerel.Xcalibur.Service.DataAccess;
using Brimerel.Xcalibur.Service.Module.ViExtension.Clients;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.ViExtension
{
    /// <summary>
    /// The cards of the instrument: slots and card types come from the simulation options when
    /// asked; this service keeps whether each card is optimized and the work running on it.
    /// </summary>
    public class GhCardsInfo : IGhCardsInfo, IViExtensionProvider
    {
        private readonly GlobalData _data;
        private readonly MethodStore _methodStore;
        private readonly ISubjectWrapper<GhCardEventArgsBase> _events;
        /// <summary>
        /// Holds the cards whose last optimization ended without an MS error; only the presence of
        /// a key is checked.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _optimized = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Optimizations and equilibrations are kept in separate dictionaries, so one of each can
        /// be registered on the same card.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _optimizations =
            new ConcurrentDictionary<string, CancellationTokenSource>();
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _equilibrations =
            new ConcurrentDictionary<string, CancellationTokenSource>();

        public GhCardsInfo(GlobalData data, MethodStore methodStore, ISubjectWrapper<GhCardEventArgsBase> events)
        {
            _data = data;
            _methodStore = methodStore;
            _events = events;
        }

        /// <summary>
        /// Read anew on every access, so changes to the instrument's cards show at once; with no
        /// instrument it is empty and every card id is unknown.
        /// </summary>
        private Dictionary<string, string> Cards => _data.Instrument?.Cards ?? new Dictionary<string, string>();

        /// <summary>
        /// A null or empty type is a known, empty slot; only an id missing from Cards throws.
        /// </summary>
        private string GetCardType(string cardId) =>
            Cards.TryGetValue(cardId, out var cardType) ? cardType : throw new ArgumentException($"Unknown card {cardId}");

        public Dictionary<string, GhCardStatus> GetAllCardStatus() => Cards.Keys.ToDictionary(k => k, GetCardStatus);

        public GhCardStatus GetCardStatus(string cardId)
        {
            // GetCardType throws for unknown ids first, so Instrument is not null when MsErrorId
            // is read; an empty slot reports not optimized even if a flag remains.
            var isCardInserted = !string.IsNullOrEmpty(GetCardType(cardId));
            return new GhCardStatus
            {
                Location = cardId,
                IsCardInserted = isCardInserted,
                IsOptimized = isCardInserted && _optimized.ContainsKey(cardId),
                MsErrorId = _data.Instrument.MsErrorId
            };
        }

        public GhCardDetails GetCardDetails(string cardId, bool refresh) =>
            new GhCardDetails { Status = GetCardStatus(cardId), CardType = GetCardType(cardId) };

        public Dictionary<string, GhCardDetails> GetAllCardDetails() =>
            Cards.Keys.ToDictionary(k => k, k => GetCardDetails(k, false));

        public bool IsAnyCardInserted() => Cards.Values.Any(cardType => !string.IsNullOrEmpty(cardType));

        public GatesheadConfigurationResponse GetGhConfiguration(bool refresh) =>
            new GatesheadConfigurationResponse { CardLocations = Cards.Keys.ToArray() };

        public bool StartEmitterOptimization(string cardId, GhCardOptimizationSettings settings)
        {
            // Unknown ids throw here; an empty slot returns false without changing any state.
            if (!GetCardStatus(cardId).IsCardInserted)
            {
                return false;
            }

            // A card being optimized is no longer optimized from the start on.
            _optimized.TryRemove(cardId, out _);
            // With Iterations 2: wait StepTime, publish status 1 of 2, wait, publish 2 of 2, then
            // the outcome. A cancel during a wait throws out of Task.Delay, so no outcome event is
            // published and the card stays unoptimized.
            return Run(_optimizations, cardId, async token =>
            {
                for (var iteration = 1; iteration <= settings.Iterations; iteration++)
                {
                    await Task.Delay(_data.Instrument.StepTime, token);
                    _events.Publish(new GhCardOptimizationStatusEventArgs
                        { Location = cardId, Iteration = iteration, Iterations = settings.Iterations });
                }

                // The MS error is read only after the last iteration; a nonzero id publishes a
                // failure and leaves the card unoptimized.
                var errorId = GetCardStatus(cardId).MsErrorId;
                if (errorId != 0)
                {
                    _events.Publish(new GhCardFailureEventArgs { Location = cardId, ErrorId = errorId });
                    return;
                }

                _optimized[cardId] = true;
                _events.Publish(new GhCardOptimizeCompletedEventArgs { Location = cardId });
            });
        }

        public bool CancelOptimization(string cardId) => Cancel(_optimizations, cardId);

        /// <summary>
        /// A method is valid for a card when the method store holds it for the card's type.
        /// </summary>
        public Task<GhMethodValidationResponse> ValidateEquilibrateMethod(string cardId, string method)
        {
            var cardType = GetCardType(cardId);
            var isValid = _methodStore.GetTemplates().Any(t => t.CardType == cardType && t.Name == method);
            return Task.FromResult(new GhMethodValidationResponse
            {
                IsValid = isValid,
                Message = isValid ? null : $"Method {method} is not installed for card type {cardType}"
            });
        }

        public async Task<bool> StartEquilibration(string cardId, string method)
        {
            var validation = await ValidateEquilibrateMethod(cardId, method);
            if (!validation.IsValid)
            {
                throw new XcsIdException((int) ErrorIdEnum.InvalidMethodError, validation.Message, null);
            }

            // False when an equilibration is already registered on the card; otherwise completion
            // is published one StepTime later unless stopped first.
            return Run(_equilibrations, cardId, async token =>
            {
                await Task.Delay(_data.Instrument.StepTime, token);
                _events.Publish(new GhEquilibrateRequestCompletedEventArgs { Location = cardId, Method = method });
            });
        }

        public Task<bool> StopEquilibration(string cardId) => Task.FromResult(Cancel(_equilibrations, cardId));

        /// <summary>
        /// Runs the work on the card in the background unless work of its kind runs there already.
        /// </summary>
        private static bool Run(ConcurrentDictionary<string, CancellationTokenSource> running, string cardId,
            Func<CancellationToken, Task> work)
        {
            // Made before TryAdd so the stored entry and the token given to the work come from one
            // source.
            var cancellation = new CancellationTokenSource();
            if (!running.TryAdd(cardId, cancellation))
            {
                return false;
            }

            // Not awaited: true is returned while the work still runs, and only cancellation is
            // caught inside.
            Task.Run(async () =>
            {
                try
                {
                    await work(cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    // Removes the entry only while it still holds this source: if Cancel removed
                    // it and a new start added another, this finally leaves the new one alone.
                    running.TryRemove(new KeyValuePair<string, CancellationTokenSource>(cardId, cancellation));
                }
            });
            return true;
        }

        private bool Cancel(ConcurrentDictionary<string, CancellationTokenSource> running, string cardId)
        {
            // Called only to throw for an unknown card.
            GetCardType(cardId);
            // The entry is removed at once, so a new start may register while the cancelled task
            // is still unwinding.
            if (!running.TryRemove(cardId, out var cancellation))
            {
                return false;
            }

            cancellation.Cancel();
            return true;
        }
    }
}
