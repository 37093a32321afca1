/*
 * Describes one sample of a sequence. FileName is set when acquisition starts, in the form
 * SequenceName_SampleName.raw.
 */
using System;

namespace Brimerel.Xcalibur.Common.Models.SequenceData.Models
{
    public class SampleInformationModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Pending, Acquiring, Acquired or Failed.
        /// </summary>
        public string Status { get; set; }
    }
}
