/*
 * Defines the event arguments about cards; every one inherits a card location from the base. Most
 * carry nothing else. The failure event adds an error id, the optimization status adds the current
 * iteration and the total, and the equilibrate completion names its method.
 */
namespace Brimerel.Xcalibur.Common.Models.GhCard.Events
{
    public class GhCardEventArgsBase
    {
        public string Location { get; set; }
    }

    public class GhCardInsertedEventArgs : GhCardEventArgsBase
    {
    }

    public class GhCardOptimizeCompletedEventArgs : GhCardEventArgsBase
    {
    }

    public class GhCardFailureEventArgs : GhCardEventArgsBase
    {
        public int ErrorId { get; set; }
    }

    public class GhCardOptimizationStatusEventArgs : GhCardEventArgsBase
    {
        public int Iteration { get; set; }

        public int Iterations { get; set; }
    }

    public class GhDeviceSourceChangedEventArgs : GhCardEventArgsBase
    {
    }

    public class GhDeviceSourceDetectedEventArgs : GhCardEventArgsBase
    {
    }

    public class GhEquilibrateRequestCompletedEventArgs : GhCardEventArgsBase
    {
        public string Method { get; set; }
    }
}
