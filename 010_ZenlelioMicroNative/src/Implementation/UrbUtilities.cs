/*
 * Turns an InteropException from native code into the matching Urb exception type, chosen by
 * NativeErrorCode. The native text becomes the message and the original exception the inner one.
 * Callers use it after catching an InteropException. It returns normally for codes it does not
 * map, so a caller must decide what happens when nothing is thrown.
 */
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation;

internal static class UrbUtilities
{
    public static void ThrowAppropriateExceptionIfError(InteropException interopException)
    {
        switch (interopException.NativeErrorCode)
        {
            case 500:
                throw new UrbMemoryAllocationException(interopException.NativeErrorText, interopException);
            case 501:
                throw new UrbInternalErrorException(interopException.NativeErrorText, interopException);
            case 502:
                throw new UrbInvalidArgumentException(interopException.NativeErrorText, interopException);
            case 504:
                throw new UrbOverwriteInvalidOffsetException(interopException.NativeErrorText, interopException);
            case 505:
                throw new UrbAppendInvalidOffsetException(interopException.NativeErrorText, interopException);
            case 506:
                throw new UrbUnexpectedCallException(interopException.NativeErrorText, interopException);
            case 507:
                throw new UrbResourceAllocationFailureException(interopException.NativeErrorText, interopException);
            // Codes 508 and 509 may carry an extra DWORD from the native side. When present, it is
            // cast to int and passed along. Unless the build enables checked arithmetic, a value
            // above int.MaxValue turns negative, e.g. 0xFFFFFFFF becomes -1.
            case 508:
                if (interopException.AdditionalDwordParameter.HasValue)
                {
                    throw new UrbFileCreationFailureException(
                        interopException.NativeErrorText,
                        (int)interopException.AdditionalDwordParameter.Value,
                        interopException);
                }

                throw new UrbFileCreationFailureException(interopException.NativeErrorText, interopException);
            case 509:
                if (interopException.AdditionalDwordParameter.HasValue)
                {
                    throw new UrbFileIoFailureException(
                        interopException.NativeErrorText,
                        (int)interopException.AdditionalDwordParameter.Value,
                        interopException);
                }

                throw new UrbFileIoFailureException(interopException.NativeErrorText, interopException);
            case 510:
                throw new UrbException(interopException.NativeErrorText, interopException);

            // mapped to system exception, since this case would normally be handled by C# instead of
            // passed to the C/C++ interop
            case 1:
                throw new ArgumentException(interopException.NativeErrorText);
            // Code 503 and any code not listed fall out of the switch, so the method returns
            // without throwing.
            case 503:
                break;
            default:
                break;
        }
    }
}
