/*
 * Gives a read-only view of an experiment's class name, name and sample names.
 */
namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    public interface IExperiment
    {
        string ExperimentClass { get; }

        string Name { get; }

        string[] Samples { get; }
    }
}
