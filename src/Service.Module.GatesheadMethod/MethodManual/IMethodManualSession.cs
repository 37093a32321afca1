using System.Collections.Generic;
using System.Threading.Tasks;
using Brimerel.Xcalibur.Common.Models.GhMethodDownload.Model;

namespace Brimerel.Xcalibur.Service.Module.GatesheadMethod.MethodManual
{
    /// <summary>
    /// Installs method templates from a zip file that holds index.json and the method files.
    /// </summary>
    public interface IMethodManualSession
    {
        /// <summary>
        /// The zip's templates of the highest version for each inserted card; the zip is kept for
        /// the update.
        /// </summary>
        Task<Dictionary<string, GhMatchedMethodTemplate>> GetMatchedLatestTemplates(string zipFileName);

        Task StartLatestTemplatesUpdate(Dictionary<string, GhMatchedMethodTemplate> selectedPairs);
    }
}
