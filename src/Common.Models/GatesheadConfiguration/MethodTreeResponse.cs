using System.Collections.Generic;

namespace Brimerel.Xcalibur.Common.Models.GatesheadConfiguration
{
    public class MethodTreeResponse
    {
        /// <summary>
        /// Card type to the names of its installed methods.
        /// </summary>
        public Dictionary<string, string[]> Methods { get; set; }
    }
}
