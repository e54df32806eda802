/*
 * Answers which slide-format conversions are licensed, and uses those answers to enable and
 * preselect input and output ComboBoxItems in a WPF window. Each licensed conversion is backed by
 * a feature object that a property requests from the shared LicenseHandler on first read and
 * caches in a field. Reactivate clears that cache so the next reads ask the handler again, and
 * Dispose releases the cached features and the handler. Some conversions are fixed to true and
 * never consult the handler. licencedFeatures turns the same flags into localized text, and
 * ActivationInfo maps the handler's activation state to an ActivationState plus a message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Converter.Common;
using Converter.XliffEnums;
using SlideConverterManagedInterface;

namespace Converter
{
  public class Licence : IDisposable
  {
    /// <summary>
    /// Set in every constructor path, including the fallback after an exception, so the feature
    /// getters and ActivationInfo can call it without a null check until Dispose clears it.
    /// </summary>
    private LicenseHandler _licHandler;
    /// <summary>
    /// Guards Dispose so that a second call returns at once instead of disposing the handler and
    /// features again.
    /// </summary>
    private bool disposedValue;

    /// <summary>
    /// Cache slots for feature objects, all null until the matching property is first read. A null
    /// result from the handler leaves the slot null, so the handler is asked again on the next
    /// read.
    /// </summary>
    private LicenseHandler.LicenseFeature _mrxsToDicom;
    private LicenseHandler.LicenseFeature _mrxsToRocheTiff;
    private LicenseHandler.LicenseFeature _mrxsToAperioTiff;
    private LicenseHandler.LicenseFeature _dicomToMrxs;
    private LicenseHandler.LicenseFeature _iSyntaxToMrxs;
    private LicenseHandler.LicenseFeature _aperioToMrxs;
    private LicenseHandler.LicenseFeature _hamamatsuToMrxs;
    private LicenseHandler.LicenseFeature _omeTiffToMrxs;
    private LicenseHandler.LicenseFeature _rocheTiffToMrxs;
    private LicenseHandler.LicenseFeature _convertFromCaseManager;
    private LicenseHandler.LicenseFeature _convertToCaseManager;
    private LicenseHandler.LicenseFeature _convertToLocal;

    /// <summary>
    /// Conversions exposed as constant true have no feature object and are reported as licensed in
    /// every case, both by the set methods and by licencedFeatures.
    /// </summary>
    public bool MrxsToMrxs => true;

    public bool MrxsToDicom
    {
      get
      {
        // Uses ??= style caching: the handler call runs only while the field is null, and its
        // result is both stored and used here. Each later getter in this class follows the same
        // pattern with its own field.
        LicenseHandler.LicenseFeature mrxsToDicom = this._mrxsToDicom ?? (this._mrxsToDicom = this._licHandler.LockLicenseMRXSToDicom());
        // A missing feature object counts as unlicensed rather than throwing.
        return mrxsToDicom != null && mrxsToDicom.Licensed;
      }
    }

    public bool MrxsToRocheTiff
    {
      get
      {
        LicenseHandler.LicenseFeature mrxsToRocheTiff = this._mrxsToRocheTiff ?? (this._mrxsToRocheTiff = this._licHandler.LockLicenseMRXSToRocheTiff());
        return mrxsToRocheTiff != null && mrxsToRocheTiff.Licensed;
      }
    }

    public bool MrxsToAperioTiff
    {
      get
      {
        LicenseHandler.LicenseFeature mrxsToAperioTiff = this._mrxsToAperioTiff ?? (this._mrxsToAperioTiff = this._licHandler.LockLicenseMRXSToSVS());
        return mrxsToAperioTiff != null && mrxsToAperioTiff.Licensed;
      }
    }

    public bool MrxsToTiledTiff => true;
    public bool MrxsToAnnotationXML => true;

    public bool DicomToMrxs
    {
      get
      {
        LicenseHandler.LicenseFeature dicomToMrxs = this._dicomToMrxs ?? (this._dicomToMrxs = this._licHandler.LockLicenseDicomToMRXS());
        return dicomToMrxs != null && dicomToMrxs.Licensed;
      }
    }

    public bool ISyntaxToMrxs
    {
      get
      {
        LicenseHandler.LicenseFeature iSyntaxToMrxs = this._iSyntaxToMrxs ?? (this._iSyntaxToMrxs = this._licHandler.LockLicenseISyntaxToMRXS());
        return iSyntaxToMrxs != null && iSyntaxToMrxs.Licensed;
      }
    }

    public bool AperioToMrxs
    {
      get
      {
        LicenseHandler.LicenseFeature aperioToMrxs = this._aperioToMrxs ?? (this._aperioToMrxs = this._licHandler.LockLicenseSVSToMRXS());
        return aperioToMrxs != null && aperioToMrxs.Licensed;
      }
    }

    public bool HamamatsuToMrxs
    {
      get
      {
        LicenseHandler.LicenseFeature hamamatsuToMrxs = this._hamamatsuToMrxs ?? (this._hamamatsuToMrxs = this._licHandler.LockLicenseNDPToMRXS());
        return hamamatsuToMrxs != null && hamamatsuToMrxs.Licensed;
      }
    }

    public bool OmeTiffToMrxs
    {
      get
      {
        LicenseHandler.LicenseFeature omeTiffToMrxs = this._omeTiffToMrxs ?? (this._omeTiffToMrxs = this._licHandler.LockLicenseOmeTiffToMRXS());
        return omeTiffToMrxs != null && omeTiffToMrxs.Licensed;
      }
    }

    public bool RocheTiffToMrxs
    {
      get
      {
        LicenseHandler.LicenseFeature rocheTiffToMrxs = this._rocheTiffToMrxs ?? (this._rocheTiffToMrxs = this._licHandler.LockLicenseRocheTiffToMRXS());
        return rocheTiffToMrxs != null && rocheTiffToMrxs.Licensed;
      }
    }

    public bool TiffToMrxs => true;
    public bool ImageToMrxs => true;

    public bool ConvertFromCaseManager
    {
      get
      {
        LicenseHandler.LicenseFeature caseManager = this._convertFromCaseManager ?? (this._convertFromCaseManager = this._licHandler.LockLicenseConvertFromCaseManager());
        return caseManager != null && caseManager.Licensed;
      }
    }

    public bool ConvertToCaseManager
    {
      get
      {
        LicenseHandler.LicenseFeature convertToCaseManager = this._convertToCaseManager ?? (this._convertToCaseManager = this._licHandler.LockLicenseConvertToCaseManager());
        return convertToCaseManager != null && convertToCaseManager.Licensed;
      }
    }

    public bool ConvertToLocalMrxs
    {
      get
      {
        LicenseHandler.LicenseFeature convertToLocalMrxs = this._convertToLocal ?? (this._convertToLocal = this._licHandler.LockLicenseConvertToLocalMrxs());
        return convertToLocalMrxs != null && convertToLocalMrxs.Licensed;
      }
    }

    /// <summary>
    /// In unattended mode, a handler is built directly with no activation check and no dialogs.
    /// Otherwise activation is checked against the given window handle, which may prompt.
    /// </summary>
    public Licence(IntPtr p_hWnd, bool unattended)
    {
      if (unattended)
      {
        this._licHandler = new LicenseHandler();
      }
      else
      {
        try
        {
          // The second argument is !unattended, which is always true inside this branch.
          this._licHandler = LicenseHandler.CheckActivationAndReactivate(p_hWnd, !unattended);
        }
        catch (Exception ex)
        {
          // One specific HResult gets a localized licence-error text. Any other exception shows
          // its own message. Both cases then fall through to a plain handler so construction still
          // succeeds.
          if (ex.HResult == -2144927140)
          {
            string message = App.ResourceLocalizer.GetString(RESOURCES.labelLicenseError);
            MessageBox.Show(message, "SlideMaster", MessageBoxButton.OK, MessageBoxImage.Hand);
          }
          else
          {
            MessageBox.Show(ex.Message, "SlideMaster", MessageBoxButton.OK, MessageBoxImage.Hand);
          }
          this._licHandler = new LicenseHandler();
        }
      }
    }

    /// <summary>
    /// The input combo boxes work as a priority chain. Each item is enabled when its own conversion
    /// is licensed, and is selected only when every item ranked above it is unavailable. MRXS ranks
    /// first and is selected whenever any MRXS output is licensed.
    /// </summary>
    public void setInMrxs(ComboBoxItem cbi)
    {
      if (this.MrxsToMrxs || this.MrxsToDicom || (this.MrxsToRocheTiff || this.MrxsToAperioTiff) || this.MrxsToTiledTiff)
      {
        cbi.IsEnabled = true;
        cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    public void setInDicom(ComboBoxItem cbi)
    {
      // Only toggles IsEnabled. Unlike the other input setters, it never selects the item.
      if (this.DicomToMrxs)
        cbi.IsEnabled = true;
      else
        cbi.IsEnabled = false;
    }

    public void setInISyntax(ComboBoxItem cbi)
    {
      if (this.ISyntaxToMrxs)
      {
        cbi.IsEnabled = true;
        // This item is preselected only when none of the MRXS outputs are licensed, so an MRXS
        // input that can be selected takes precedence.
        if (!this.MrxsToMrxs && !this.MrxsToDicom && (!this.MrxsToRocheTiff && !this.MrxsToAperioTiff) && !this.MrxsToTiledTiff)
          cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    public void setInAperio(ComboBoxItem cbi)
    {
      if (this.AperioToMrxs)
      {
        cbi.IsEnabled = true;
        if (!this.MrxsToMrxs && !this.MrxsToDicom && (!this.MrxsToRocheTiff && !this.MrxsToAperioTiff) && !this.MrxsToTiledTiff)
          cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    public void setInHamamatsu(ComboBoxItem cbi)
    {
      if (this.HamamatsuToMrxs)
      {
        cbi.IsEnabled = true;
        // The higher-ranked items checked here are the MRXS outputs plus Aperio input.
        if (!this.MrxsToMrxs && !this.MrxsToDicom && (!this.MrxsToRocheTiff && !this.MrxsToAperioTiff) && !this.AperioToMrxs)
          cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    public void setInOmeTiff(ComboBoxItem cbi)
    {
      if (this.OmeTiffToMrxs)
      {
        cbi.IsEnabled = true;
        // OME-TIFF ranks below MRXS, Aperio and Hamamatsu, so it is selected only if all of those
        // are unavailable.
        if (!this.MrxsToMrxs && !this.MrxsToDicom && (!this.MrxsToRocheTiff && !this.MrxsToAperioTiff) && (!this.AperioToMrxs && !this.HamamatsuToMrxs))
          cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    public void setInRocheTiff(ComboBoxItem cbi)
    {
      if (this.RocheTiffToMrxs)
      {
        cbi.IsEnabled = true;
        // Roche TIFF adds OME-TIFF to the list of higher-ranked inputs that must be unavailable.
        if (!this.MrxsToMrxs && !this.MrxsToDicom && (!this.MrxsToRocheTiff && !this.MrxsToAperioTiff) && (!this.AperioToMrxs && !this.HamamatsuToMrxs && !this.OmeTiffToMrxs))
          cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    public void setInTiff(ComboBoxItem cbi)
    {
      if (this.TiffToMrxs)
      {
        cbi.IsEnabled = true;
        // The conditions here and in setInImage list different higher-ranked inputs than the
        // setters above them.
        if (!this.MrxsToMrxs && !this.MrxsToDicom && (!this.MrxsToRocheTiff && !this.MrxsToAperioTiff) && (!this.AperioToMrxs && !this.HamamatsuToMrxs))
          cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    public void setInImage(ComboBoxItem cbi)
    {
      if (this.ImageToMrxs)
      {
        cbi.IsEnabled = true;
        if (!this.MrxsToMrxs && !this.MrxsToDicom && (!this.MrxsToRocheTiff && !this.MrxsToAperioTiff) && (!this.AperioToMrxs && !this.HamamatsuToMrxs && !this.TiffToMrxs))
          cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    /// <summary>
    /// The item starts disabled, and a case re-enables and selects it only when that input format's
    /// conversion to MRXS is licensed. Input formats not listed here, or unlicensed ones, leave it
    /// disabled. For example, eNdpi with HamamatsuToMrxs false stays disabled.
    /// </summary>
    public void setOutMrxs(ComboBoxItem cbi, SlideFormat input)
    {
      cbi.IsEnabled = false;
      switch (input)
      {
        case SlideFormat.eMrxs:
          if (!this.MrxsToMrxs)
            break;
          cbi.IsEnabled = true;
          cbi.IsSelected = true;
          break;
        case SlideFormat.eDicom:
          if (!this.DicomToMrxs)
            break;
          cbi.IsEnabled = true;
          cbi.IsSelected = true;
          break;
        case SlideFormat.ePhilipsDp600:
          if (!this.ISyntaxToMrxs)
            break;
          cbi.IsEnabled = true;
          cbi.IsSelected = true;
          break;
        case SlideFormat.eAperio:
          if (!this.AperioToMrxs)
            break;
          cbi.IsEnabled = true;
          cbi.IsSelected = true;
          break;
        case SlideFormat.eNdpi:
          if (!this.HamamatsuToMrxs)
            break;
          cbi.IsEnabled = true;
          cbi.IsSelected = true;
          break;
        case SlideFormat.eOmeTiff:
          if (!this.OmeTiffToMrxs)
            break;
          cbi.IsEnabled = true;
          cbi.IsSelected = true;
          break;
        case SlideFormat.eTiffPyramid:
          if (!this.RocheTiffToMrxs)
            break;
          cbi.IsEnabled = true;
          cbi.IsSelected = true;
          break;
        case SlideFormat.eTiff:
          if (!this.TiffToMrxs)
            break;
          cbi.IsEnabled = true;
          cbi.IsSelected = true;
          break;
        case SlideFormat.ePlainImage:
          if (!this.ImageToMrxs)
            break;
          cbi.IsEnabled = true;
          cbi.IsSelected = true;
          break;
      }
    }

    /// <summary>
    /// Non-MRXS outputs apply only to MRXS input. Their selection priority is MRXS, then DICOM,
    /// Aperio TIFF, Roche TIFF, tiled TIFF and annotation XML. Each setter selects its item only if
    /// every output ranked above it is unlicensed.
    /// </summary>
    public void setOutDicom(ComboBoxItem cbi, SlideFormat input)
    {
      if (input == SlideFormat.eMrxs && this.MrxsToDicom)
      {
        cbi.IsEnabled = true;
        // When MRXS output is available, DICOM stays enabled but unselected, leaving the selection
        // made by setOutMrxs in place.
        if (this.MrxsToMrxs)
          return;
        cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    public void setOutAperioTiff(ComboBoxItem cbi, SlideFormat input)
    {
      if (input == SlideFormat.eMrxs && this.MrxsToAperioTiff)
      {
        cbi.IsEnabled = true;
        // Aperio TIFF yields to MRXS and DICOM output.
        if (this.MrxsToMrxs || this.MrxsToDicom)
          return;
        cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    public void setOutRocheTiff(ComboBoxItem cbi, SlideFormat input)
    {
      if (input == SlideFormat.eMrxs && this.MrxsToRocheTiff)
      {
        cbi.IsEnabled = true;
        // Roche TIFF ranks below Aperio TIFF, so it also yields when MRXS-to-Aperio is licensed.
        if (this.MrxsToMrxs || this.MrxsToDicom || this.MrxsToAperioTiff)
          return;
        cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    public void setOutTiledTiff(ComboBoxItem cbi, SlideFormat input)
    {
      if (input == SlideFormat.eMrxs && this.MrxsToTiledTiff)
      {
        cbi.IsEnabled = true;
        if (this.MrxsToMrxs || this.MrxsToDicom || (this.MrxsToAperioTiff || this.MrxsToRocheTiff))
          return;
        cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    public void setOutAnnotationXML(ComboBoxItem cbi, SlideFormat input)
    {
      if (input == SlideFormat.eMrxs && this.MrxsToAnnotationXML)
      {
        cbi.IsEnabled = true;
        // Annotation XML is last in the chain and checks every other MRXS output before selecting
        // itself.
        if (this.MrxsToMrxs || this.MrxsToDicom || (this.MrxsToAperioTiff || this.MrxsToRocheTiff) || this.MrxsToTiledTiff)
          return;
        cbi.IsSelected = true;
      }
      else
        cbi.IsEnabled = false;
    }

    /// <summary>
    /// Each licensed feature appends its localized label followed by '\n', in a fixed order, and
    /// then the final newline is trimmed. For example, two labels A and B give "A\nB\n", which
    /// becomes "A\nB". Reading these properties may trigger handler calls for features not yet
    /// cached.
    /// </summary>
    public string licencedFeatures()
    {
      string str = string.Empty;
      if (this.MrxsToMrxs)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingMRXSToMRXS)}\n";
      if (this.MrxsToDicom)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingMRXSToDICOM)}\n";
      if (this.MrxsToRocheTiff)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingMRXSToROCHETIFF)}\n";
      if (this.MrxsToAperioTiff)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingMRXSToSVS)}\n";
      if (this.MrxsToTiledTiff)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingMRXSToTIFF)}\n";
      if (this.MrxsToAnnotationXML)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingMRXSToANNOTATIONXML)}\n";
      if (this.DicomToMrxs)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingDICOMToMRXS)}\n";
      if (this.ISyntaxToMrxs)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingISYNTAXToMRXS)}\n";
      if (this.AperioToMrxs)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingSVSToMRXS)}\n";
      if (this.HamamatsuToMrxs)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingNDPToMRXS)}\n";
      if (this.OmeTiffToMrxs)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingOMETIFFToMRXS)}\n";
      if (this.RocheTiffToMrxs)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingROCHETIFFToMRXS)}\n";
      if (this.TiffToMrxs)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingTIFFToMRXS)}\n";
      if (this.ImageToMrxs)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingPLAINIMAGEToMRXS)}\n";
      if (this.ConvertFromCaseManager)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingConvertFromCaseManager)}\n";
      if (this.ConvertToCaseManager)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingConvertToCaseManager)}\n";
      if (this.ConvertToLocalMrxs)
        str = $"{str}{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingConvertToLocal)}\n";
      // Without this guard, an empty result would make Substring take a length of -1.
      if (str != string.Empty)
        str = str.Substring(0, str.Length - 1);
      return str;
    }

    /// <summary>
    /// Trace: if not activated, the result is NotActivated with the not-activated text. If
    /// activated but there is no licence and activation is required, the result is NotActivated. A
    /// trial shows its end date and then reports NotActivated if expired, otherwise
    /// ReactivationComingSoon or Activated. Any other activated state is Activated. The method
    /// never returns Unknown.
    /// </summary>
    public Licence.ActivationState ActivationInfo(out string p_ActivationInfo)
    {
      bool p_Trial;
      DateTime p_ActiveTill;
      bool p_Expired;
      bool p_ComingSoon;
      if (this._licHandler.IsActivated(out p_Trial, out p_ActiveTill, out p_Expired, out p_ComingSoon))
      {
        bool flag = this._licHandler.HasLicense();
        bool p_Licensed;
        bool p_IsActivationRequired;
        this._licHandler.GetRequirements(out p_Licensed, out p_IsActivationRequired);
        // The licence check and the requirement check must both fail before an activated handler
        // is reported as not licensed. A missing licence alone is not enough when activation is
        // not required.
        if (!flag & p_IsActivationRequired)
        {
          p_ActivationInfo = App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingNotLicensed);
          return Licence.ActivationState.NotActivated;
        }
        if (p_Trial)
        {
          // The "D" format renders the end date as a long date in the current culture. The same
          // text is kept even when the trial has expired.
          p_ActivationInfo = $"{App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingActivatedUntil)} {p_ActiveTill:D}.";
          if (!p_Expired)
            return p_ComingSoon ? Licence.ActivationState.ReactivationComingSoon : Licence.ActivationState.Activated;
          return Licence.ActivationState.NotActivated;
        }
        p_ActivationInfo = App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingActivated);
        return Licence.ActivationState.Activated;
      }
      p_ActivationInfo = App.ResourceLocalizer.GetString(RESOURCES.labelLicHandlingNotActivated);
      return Licence.ActivationState.NotActivated;
    }

    /// <summary>
    /// Nulls every cached feature so each property asks the refreshed handler again on its next
    /// read. This makes the set methods and licencedFeatures reflect the new licence state.
    /// </summary>
    public void Reactivate()
    {
      this._licHandler.Reactivate();
      this._mrxsToDicom = null;
      this._mrxsToRocheTiff = null;
      this._mrxsToAperioTiff = null;
      this._dicomToMrxs = null;
      this._iSyntaxToMrxs = null;
      this._aperioToMrxs = null;
      this._hamamatsuToMrxs = null;
      this._omeTiffToMrxs = null;
      this._rocheTiffToMrxs = null;
      this._convertFromCaseManager = null;
      this._convertToCaseManager = null;
      this._convertToLocal = null;
    }

    /// <summary>
    /// Standard dispose pattern. Managed resources are released only when disposing is true, while
    /// the flag is set in both cases. Each cached feature is disposed if present and then cleared.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (this.disposedValue)
        return;
      if (disposing)
      {
        this._mrxsToDicom?.Dispose();
        this._mrxsToDicom = null;
        this._dicomToMrxs?.Dispose();
        this._dicomToMrxs = null;
        this._mrxsToRocheTiff?.Dispose();
        this._mrxsToRocheTiff = null;
        this._mrxsToAperioTiff?.Dispose();
        this._mrxsToAperioTiff = null;
        this._iSyntaxToMrxs?.Dispose();
        this._iSyntaxToMrxs = null;
        this._aperioToMrxs?.Dispose();
        this._aperioToMrxs = null;
        this._hamamatsuToMrxs?.Dispose();
        this._hamamatsuToMrxs = null;
        this._omeTiffToMrxs?.Dispose();
        this._omeTiffToMrxs = null;
        this._rocheTiffToMrxs?.Dispose();
        this._rocheTiffToMrxs = null;
        // This call has no null-conditional, so it relies on the handler having been set by the
        // constructor. The disposedValue guard keeps it from being reached a second time.
        this._licHandler.Dispose();
        this._licHandler = null;
        this._convertFromCaseManager?.Dispose();
        this._convertFromCaseManager = null;
        this._convertToCaseManager?.Dispose();
        this._convertToCaseManager = null;
        this._convertToLocal?.Dispose();
        this._convertToLocal = null;
      }
      this.disposedValue = true;
    }

    public void Dispose()
    {
      this.Dispose(true);
      // Suppressing finalization here means the finalizer path of Dispose(false) is skipped once
      // explicit disposal has run.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Result of ActivationInfo, telling the caller whether the licence is usable and whether a
    /// trial is nearing its end.
    /// </summary>
    public enum ActivationState
    {
      Unknown,
      NotActivated,
      ReactivationComingSoon,
      Activated,
    }
  }
}
