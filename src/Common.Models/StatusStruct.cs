/*
 * A value type with a single busy flag, whose default is not busy.
 */
namespace Brimerel.Xcalibur.Common.Models
{
    public struct StatusStruct
    {
        public bool IsBusy { get; set; }
    }
}
