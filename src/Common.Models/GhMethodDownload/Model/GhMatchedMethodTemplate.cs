namespace Brimerel.Xcalibur.Common.Models.GhMethodDownload.Model
{
    /// <summary>
    /// A method template, matched to the card at Location.
    /// </summary>
    public class GhMatchedMethodTemplate
    {
        public string Location { get; set; }

        public string Name { get; set; }

        public string CardType { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// The name of the method file.
        /// </summary>
        public string File { get; set; }
    }
}
