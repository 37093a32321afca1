/*
 * Pairs a card's status with the type of card that is inserted.
 */
namespace Brimerel.Xcalibur.Common.Models.GhCard
{
    public class GhCardDetails
    {
        public GhCardStatus Status { get; set; }

        public string CardType { get; set; }
    }
}
