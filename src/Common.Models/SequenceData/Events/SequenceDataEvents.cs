using Brimerel.Xcalibur.Common.Models.SequenceData.Models;

namespace Brimerel.Xcalibur.Common.Models.SequenceData.Events
{
    public class SampleChangedEventArgs : SequenceDataEventArgsBase
    {
        public SampleInformationModel Sample { get; set; }
    }

    /// <summary>
    /// A sequence was added to the queue or removed from it.
    /// </summary>
    public class SequenceListChangedEventArgs : SequenceDataEventArgsBase
    {
    }
}
