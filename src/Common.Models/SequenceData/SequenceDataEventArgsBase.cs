/*
 * Serves as the base of sequence events and names the sequence concerned by Guid.
 */
using System;

namespace Brimerel.Xcalibur.Common.Models.SequenceData
{
    public class SequenceDataEventArgsBase
    {
        public Guid SequenceId { get; set; }
    }
}
