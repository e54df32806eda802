using System;

namespace FellowOakDicomAPIWrapper
{
    /// <summary>
    /// Runs calls into fo-dicom and hands their failures on as InvalidOperationException, with the
    /// original exception as InnerException.
    /// </summary>
    public static class ExceptionUtilities
    {
        public static T Try<T>(Func<T> body)
        {
            try
            {
                return body();
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(e.Message, e);
            }
        }

        public static void WrapException(Action body)
        {
            Try(() =>
            {
                body();
                return true;
            });
        }
    }
}
