/*
 * Wraps a license handler object from ConverterHelperWrapper and exposes activation queries,
 * reactivation and one lock method per conversion path. A handler comes either from the public
 * constructor or from CheckActivationAndReactivate. Every Lock method passes the held handler to
 * the wrapper and wraps whatever feature object comes back in a LicenseFeature. Both
 * LicenseHandler and LicenseFeature release their object with Marshal.ReleaseComObject on Dispose
 * and then set the field to null, so later calls hand null to the wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace Converter.Common;
public class LicenseHandler : IDisposable
{
    /// <summary>
    /// Handler passed to every wrapper call below; set by either constructor and null after
    /// Dispose.
    /// </summary>
    private object licHandler;

    /// <summary>
    /// Adopts an already-obtained handler; only CheckActivationAndReactivate uses it.
    /// </summary>
    private LicenseHandler(object lichand)
    {
        this.licHandler = lichand;
    }

    /// <summary>
    /// Lets the wrapper create a new handler and write it straight into the field.
    /// </summary>
    public LicenseHandler()
    {
        ConverterHelperWrapper.CreateLicenseHandler(out this.licHandler);
    }

    /// <summary>
    /// Passes the window handle and the reactivation flag to the wrapper, then wraps the returned
    /// handler object.
    /// </summary>
    public static LicenseHandler CheckActivationAndReactivate(System.IntPtr p_hWnd, bool allowReactivation)
    {
        return new LicenseHandler(ConverterHelperWrapper.CheckActivationAndReactivate(p_hWnd, allowReactivation));
    }
    
    /// <summary>
    /// Holds one locked feature; Licensed reflects whether a feature object came back, and Dispose
    /// releases it.
    /// </summary>
    public class LicenseFeature: IDisposable
    {
        private object feature;

        internal LicenseFeature(object ftr)
        {
            this.feature = ftr;
        }

        /// <summary>
        /// True only while a non-null feature is held, so it also reads false once Dispose has
        /// nulled the field.
        /// </summary>
        public bool Licensed
        {
            get { return feature != null; }
        }

        private bool disposedValue;
        /// <summary>
        /// The disposedValue guard makes a second Dispose a no-op. The object is released only when
        /// disposing is true, but the field is cleared in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (feature != null)
                    {
                        Marshal.ReleaseComObject(feature);
                    }
                }

                feature = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }


    }

    
    /// <summary>
    /// Same pattern as every Lock method below: the wrapper writes the feature out, a null feature
    /// yields Licensed == false, and the returned LicenseFeature should be disposed to release the
    /// feature object.
    /// </summary>
    public LicenseFeature LockLicenseDicomToMRXS()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseDicomToMRXS(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicenseISyntaxToMRXS()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseISyntaxToMRXS(licHandler, out feature);
        return new LicenseFeature(feature);
    }
    

    public LicenseFeature LockLicenseSVSToMRXS()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseSVSToMRXS(licHandler, out feature);
        return new LicenseFeature(feature);
    }
    
    public LicenseFeature LockLicenseNDPToMRXS()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseNDPToMRXS(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicenseOmeTiffToMRXS()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseOmeTiffToMRXS(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicenseRocheTiffToMRXS()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseRocheTiffToMRXS(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicensePlainTiffToMRXS()
    {
        object feature;
        ConverterHelperWrapper.LockLicensePlainTiffToMRXS(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicensePlainImageToMRXS()
    {
        object feature;
        ConverterHelperWrapper.LockLicensePlainImageToMRXS(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicenseMRXSToDicom()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseMRXSToDicom(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicenseMRXSToSVS()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseMRXSToSVS(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicenseMRXSToRocheTiff()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseMRXSToRocheTiff(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicenseMRXSToTiledTiff()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseMRXSToTiledTiff(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicenseMRXSToOMETIFF()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseMRXSToOmeTiff(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicenseConvertFromCaseManager()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseConvertFromCaseManager(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicenseConvertToCaseManager()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseConvertToCaseManager(licHandler, out feature);
        return new LicenseFeature(feature);
    }

    public LicenseFeature LockLicenseConvertToLocalMrxs()
    {
        object feature;
        ConverterHelperWrapper.LockLicenseConvertToLocalMrxs(licHandler, out feature);
        return new LicenseFeature(feature);
    }


    /// <summary>
    /// Returns the wrapper's activation result and fills four flags and a date describing the next
    /// license check.
    /// </summary>
    public bool IsActivated(out bool p_NextLicenseCheckDateExists, out DateTime p_NextLicenseCheckDate, out bool p_NextLicenseCheckDateExpired, out bool p_NextLicenseCheckDateComingSoon)
    {
        return ConverterHelperWrapper.IsActivated(licHandler, out p_NextLicenseCheckDateExists, out p_NextLicenseCheckDate, out p_NextLicenseCheckDateExpired, out p_NextLicenseCheckDateComingSoon);
    }

    /// <summary>
    /// Both requirement flags come straight from the wrapper for this handler.
    /// </summary>
    public void GetRequirements(out bool p_ActivationRequired, out bool p_LicenseRequired)
    {
        ConverterHelperWrapper.GetRequirements(licHandler, out p_ActivationRequired, out p_LicenseRequired);
    }

    public bool HasLicense()
    {
        return ConverterHelperWrapper.HasLicense(licHandler);
    }

    /// <summary>
    /// Triggers reactivation through the wrapper for the held handler.
    /// </summary>
    public void Reactivate()
    {
        ConverterHelperWrapper.ReactivateNow(licHandler);
    }

    private bool disposedValue;
    /// <summary>
    /// Same guard as LicenseFeature: the handler is released only once, and only when called from
    /// Dispose rather than with disposing false.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                if (licHandler != null)
                {
                    Marshal.ReleaseComObject(licHandler);
                }
            }

            licHandler = null;
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

}
