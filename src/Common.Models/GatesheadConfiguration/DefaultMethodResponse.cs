/*
 * Names the default method and its version for one card type.
 */
namespace Brimerel.Xcalibur.Common.Models.GatesheadConfiguration
{
    public class DefaultMethodResponse
    {
        public string CardType { get; set; }

        public string Method { get; set; }

        public int Version { get; set; }
    }
}
