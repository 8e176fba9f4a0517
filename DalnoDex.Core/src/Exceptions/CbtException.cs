/*
 * Base exception that carries a CbtExceptionType and an optional extra message. The standard
 * Exception message is built from the type by ExaminationDialogTypeExt.ErrorMessage, while
 * ErrorMessageJa is stored separately and is put in front of the output by ToString.
 */
using System;
using DalnoDex.Core.Services;

namespace DalnoDex.Core.Exceptions
{
    public class CbtException : Exception
    {
        /// <summary>
        /// Null when the constructor argument is omitted; ToString then prints an empty Reason.
        /// </summary>
        public string ErrorMessageJa { get; set; }

        public CbtExceptionType CbtExceptionType { get; }

        public CbtException(CbtExceptionType cbtExceptionType, Exception innerException, string errorMessageJa = null)
            : base(ExaminationDialogTypeExt.ErrorMessage(cbtExceptionType), innerException)
        {
            ErrorMessageJa = errorMessageJa;
            CbtExceptionType = cbtExceptionType;
        }

        public CbtException(CbtExceptionType cbtExceptionType, string errorMessageJa = null)
            : base(ExaminationDialogTypeExt.ErrorMessage(cbtExceptionType))
        {
            ErrorMessageJa = errorMessageJa;
            CbtExceptionType = cbtExceptionType;
        }

        public override string ToString()
        {
            // For example, ErrorMessageJa "x" gives "Reason=x", a newline, and then the standard
            // Exception text with its type, message and stack trace.
            return $"Reason={ErrorMessageJa}\n{base.ToString()}";
        }
    }
}
