namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    public class Experiment : IExperiment
    {
        /// <summary>
        /// The full name of the experiment's class, which tells the controller what to read.
        /// </summary>
        public string ExperimentClass { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The names of the samples to acquire, in order.
        /// </summary>
        public string[] Samples { get; set; }
    }
}
