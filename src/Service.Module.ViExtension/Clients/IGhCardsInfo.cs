using System.Collections.Generic;
using System.Threading.Tasks;
using Brimerel.Xcalibur.Common.Models.GatesheadConfiguration;
using Brimerel.Xcalibur.Common.Models.GhCard;

namespace Brimerel.Xcalibur.Service.Module.ViExtension.Clients
{
    /// <summary>
    /// The Gateshead cards by location. An unknown location throws.
    /// </summary>
    public interface IGhCardsInfo
    {
        Dictionary<string, GhCardStatus> GetAllCardStatus();

        GhCardStatus GetCardStatus(string cardId);

        GhCardDetails GetCardDetails(string cardId, bool refresh);

        Dictionary<string, GhCardDetails> GetAllCardDetails();

        bool IsAnyCardInserted();

        /// <summary>
        /// Starts the optimization of an inserted card's emitter; false when the slot is empty or
        /// one is running.
        /// </summary>
        bool StartEmitterOptimization(string cardId, GhCardOptimizationSettings settings);

        /// <summary>
        /// Cancels the running optimization; false when none runs.
        /// </summary>
        bool CancelOptimization(string cardId);

        GatesheadConfigurationResponse GetGhConfiguration(bool refresh);

        Task<GhMethodValidationResponse> ValidateEquilibrateMethod(string cardId, string method);

        Task<bool> StartEquilibration(string cardId, string method);

        Task<bool> StopEquilibration(string cardId);
    }
}
