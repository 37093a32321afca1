/*
 * Holds how many optimization iterations to run for a card.
 */
namespace Brimerel.Xcalibur.Common.Models.GhCard
{
    public class GhCardOptimizationSettings
    {
        public int Iterations { get; set; }
    }
}
