/*
 * Builds the exception message for a CbtExceptionType from localized resources, prefixed with the
 * type's numeric code.
 */
using DalnoDex.Core.Services.Application;

namespace DalnoDex.Core.Exceptions
{
    public static class ExaminationDialogTypeExt
    {
        public static string ErrorMessage(this CbtExceptionType cbtExceptionType)
        {
            string message;
            // Types whose numeric value is below 10 get the headset message resource; all others
            // get the general unhandled-exception message.
            if (10 > (int)cbtExceptionType)
            {
                message = ResourceService.Current.GetString("App_UnhandledExceptionHeadsetMessage");
            }
            else
            {
                message = ResourceService.Current.GetString("App_UnhandledExceptionMessage");
            }
            // The code is padded to two digits: value 3 gives "03: " followed by the message, and
            // value 12 gives "12: ".
            return $"{(int)cbtExceptionType:00}: {message}";
        }
    }
}
