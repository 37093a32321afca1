/*
 * Carries the card type for which a default method is selected.
 */
namespace Brimerel.Xcalibur.Common.Models.GatesheadConfiguration
{
    public class DefaultMethodSelection
    {
        public string CardType { get; set; }
    }
}
