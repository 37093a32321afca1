using System.Collections.Generic;
using System.Threading.Tasks;
using Brimerel.Xcalibur.Common.Models.GhMethodDownload.Model;

namespace Brimerel.Xcalibur.Service.Module.GatesheadMethod
{
    /// <summary>
    /// Downloads method templates from the method server and installs them. A session id that is
    /// not the last session's throws.
    /// </summary>
    public interface IMethodDownloadSession
    {
        /// <summary>
        /// The server's templates of the highest version for each inserted card, by card location.
        /// </summary>
        Task<Dictionary<string, GhMatchedMethodTemplate>> GetDetectedMatchedLatestTemplate();

        /// <summary>
        /// Starts downloading the templates in the background and returns the new session's id.
        /// </summary>
        Task<string> StartDownloadSession(Dictionary<string, GhMatchedMethodTemplate> selectedPairs);

        /// <summary>
        /// The status of the last session.
        /// </summary>
        Task<GhMethodDownloadSessionStatus> GetStatus();

        Task CancelDownloadSession(string sessionId);

        /// <summary>
        /// Downloads again the templates that a failed session left.
        /// </summary>
        Task RetryDownloadSession(string sessionId);

        /// <summary>
        /// n > 0 makes the n-th template of the next session fail once; 0 turns that off.
        /// </summary>
        Task SetDemoScenario(int demo);
    }
}
