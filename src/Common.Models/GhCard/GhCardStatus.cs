/*
 * Describes one card slot: whether a card is inserted and optimized, and the MS error id.
 */
namespace Brimerel.Xcalibur.Common.Models.GhCard
{
    public class GhCardStatus
    {
        public string Location { get; set; }

        public bool IsCardInserted { get; set; }

        public bool IsOptimized { get; set; }

        public int MsErrorId { get; set; }
    }
}
