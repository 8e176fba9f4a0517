/*
 * Exception type that adds nothing to CbtException.
 */
using System;

namespace DalnoDex.Core.Exceptions
{
    /// <summary>
    /// Both constructors pass every argument to the base class, which builds the message from the
    /// exception type and keeps the optional text in ErrorMessageJa.
    /// </summary>
    public class CbtServerResponseException : CbtException
    {
        public CbtServerResponseException(CbtExceptionType cbtExceptionType, Exception innerException, string errorMessageJa = null)
            : base(cbtExceptionType, innerException, errorMessageJa)
        {
        }

        public CbtServerResponseException(CbtExceptionType cbtExceptionType, string errorMessageJa = null)
            : base(cbtExceptionType, errorMessageJa)
        {
        }
    }
}
