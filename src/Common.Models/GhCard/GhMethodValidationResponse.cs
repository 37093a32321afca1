/*
 * Gives the result of validating a method, with a message about the outcome.
 */
namespace Brimerel.Xcalibur.Common.Models.GhCard
{
    public class GhMethodValidationResponse
    {
        public bool IsValid { get; set; }

        public string Message { get; set; }
    }
}
