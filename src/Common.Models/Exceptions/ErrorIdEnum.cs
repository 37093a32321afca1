/*
 * Error ids start at 1500, and the later members follow in order, 1501 to 1503.
 */
namespace Brimerel.Xcalibur.Common.Models.Exceptions
{
    public enum ErrorIdEnum
    {
        UnknownError = 1500,
        DefaultMethodSetRequestError,
        MethodManualZipNotFoundError,
        InvalidMethodError
    }
}
