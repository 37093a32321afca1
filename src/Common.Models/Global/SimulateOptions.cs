using System.Collections.Generic;

namespace Brimerel.Xcalibur.Common.Models.Global
{
    /// <summary>
    /// The simulated instrument.
    /// </summary>
    public class SimulateOptions
    {
        /// <summary>
        /// Card location to the type of the card inserted there; an empty type is an empty slot.
        /// </summary>
        public Dictionary<string, string> Cards { get; set; } = new Dictionary<string, string>();

        public string[] Devices { get; set; } = new string[0];

        /// <summary>
        /// The error the simulated MS reports, 0 for none.
        /// </summary>
        public int MsErrorId { get; set; }

        /// <summary>
        /// Milliseconds that one injection, optimization iteration or equilibration takes.
        /// </summary>
        public int StepTime { get; set; }
    }
}
