/*
 * Lists the configuration's card locations as plain strings.
 */
namespace Brimerel.Xcalibur.Common.Models.GatesheadConfiguration
{
    public class GatesheadConfigurationResponse
    {
        public string[] CardLocations { get; set; }
    }
}
