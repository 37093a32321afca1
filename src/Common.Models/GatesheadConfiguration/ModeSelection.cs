/*
 * Carries the card types chosen for a mode selection.
 */
namespace Brimerel.Xcalibur.Common.Models.GatesheadConfiguration
{
    public class ModeSelection
    {
        public string[] CardTypes { get; set; }
    }
}
