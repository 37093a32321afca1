/*
 * Gives the result of validating default methods and names the methods that failed.
 */
namespace Brimerel.Xcalibur.Common.Models.GatesheadConfiguration
{
    public class DefaultMethodValidationResponse
    {
        public bool IsValid { get; set; }

        public string[] InvalidMethods { get; set; }
    }
}
