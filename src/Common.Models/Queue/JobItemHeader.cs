namespace Brimerel.Xcalibur.Common.Models.Queue
{
    public class JobItemHeader
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Running, Paused, Stopped, Completed or Failed.
        /// </summary>
        public string Status { get; set; }
    }
}
