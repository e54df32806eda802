using System;

namespace _fenlaVik
{
    /// <summary>
    /// A failed STOW-RS upload; the error code is the HResult.
    /// </summary>
    public class StowRSException : Exception
    {
        public StowRSException(string message, Exception inner, int errorCode)
            : base(message, inner)
        {
            HResult = errorCode;
        }
    }

    internal static class RegionLocalizer
    {
        /// <summary>
        /// Set when building the region localizer image failed; the targets then drop what they
        /// hold instead of sending it.
        /// </summary>
        internal static bool ErrorDuringCreate { get; set; }
    }
}
