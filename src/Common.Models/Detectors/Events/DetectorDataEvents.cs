/*
 * Declares an empty base for detector event arguments and one empty subclass of it.
 */
namespace Brimerel.Xcalibur.Common.Models.Detectors.Events
{
    public class DetectorDataEventArgsBase
    {
    }

    public class NominalFlowGradientEventArgs : DetectorDataEventArgsBase
    {
    }
}
