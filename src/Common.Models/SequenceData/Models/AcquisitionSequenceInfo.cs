/*
 * Holds one job's queued sequence. AcquisitionController works through its Samples list front to
 * back and takes the first Pending sample each time.
 */
using System;
using System.Collections.Generic;
using Brimerel.Xcalibur.Service.Module.Acquisition.Interfaces;

namespace Brimerel.Xcalibur.Common.Models.SequenceData.Models
{
    public class AcquisitionSequenceInfo : ISequenceData
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string JobId { get; set; }

        public List<SampleInformationModel> Samples { get; set; }
    }
}
