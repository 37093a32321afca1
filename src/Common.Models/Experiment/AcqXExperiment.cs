/*
 * Subclasses Experiment without adding members, so it carries exactly the same data.
 */
namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    public class AcqXExperiment : Experiment
    {
    }
}
