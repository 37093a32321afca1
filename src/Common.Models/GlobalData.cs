using Brimerel.Xcalibur.Common.Models.Global;

namespace Brimerel.Xcalibur.Common.Models
{
    /// <summary>
    /// Data shared by the whole service. Options describe the simulated instrument; every consumer
    /// reads them when it acts, so a change takes effect at once.
    /// </summary>
    public class GlobalData
    {
        public bool IsSimulationEnabled { get; set; }

        public SimulateOptions Options { get; set; }

        /// <summary>
        /// The instrument as it is simulated, or null when no instrument is connected.
        /// </summary>
        public SimulateOptions Instrument => IsSimulationEnabled ? Options : null;
    }
}
