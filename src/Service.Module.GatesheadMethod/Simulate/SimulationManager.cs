using Microsoft.Extensions.Configuration;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Global;

namespace Brimerel.Xcalibur.Service.Module.GatesheadMethod.Simulate
{
    /// <summary>
    /// Simulates the instrument: sets the options that describe it from the Simulation settings.
    /// </summary>
    public class SimulationManager
    {
        public SimulationManager(GlobalData data, IConfiguration configuration)
        {
            data.Options = configuration.GetSection("Simulation").Get<SimulateOptions>();
        }
    }
}
