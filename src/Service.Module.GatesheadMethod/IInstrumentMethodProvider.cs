using Brimerel.Xcalibur.Common.Models.GatesheadConfiguration;

namespace Brimerel.Xcalibur.Service.Module.GatesheadMethod
{
    /// <summary>
    /// The installed instrument methods.
    /// </summary>
    public interface IInstrumentMethodProvider
    {
        /// <summary>
        /// The names of the installed methods of each selected card type.
        /// </summary>
        MethodTreeResponse GetMethodTree(ModeSelection selection);

        /// <summary>
        /// The installed method of the highest version of the card type.
        /// </summary>
        DefaultMethodResponse GetDefaultMethodForMethodTreeResponse(DefaultMethodSelection selection);

        /// <summary>
        /// Valid when there are methods and each is installed.
        /// </summary>
        DefaultMethodValidationResponse ValidateDefaultMethod(string[] methods);
    }
}
