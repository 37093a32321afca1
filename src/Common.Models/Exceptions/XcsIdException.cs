using System;

namespace Brimerel.Xcalibur.Common.Models.Exceptions
{
    /// <summary>
    /// An exception that carries a numeric error id for the client.
    /// </summary>
    public class XcsIdException : Exception
    {
        public XcsIdException(int errorId, string message, Exception inner) : base(message, inner)
        {
            ErrorId = errorId;
        }

        public int ErrorId { get; }
    }
}
