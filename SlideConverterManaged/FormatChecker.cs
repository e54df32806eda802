/*
 * Holds one native format-checking object for its lifetime and offers managed calls that detect
 * slide and TIFF formats, list master files of slides in a directory and the files involved with
 * one master file, and set two TIFF checking options. Enum values pass between SlideFormat and the
 * wrapper's format enum by numeric cast. Exceptions are logged and turned into a FORMAT_ANY or
 * false result instead of reaching the caller.
 */
namespace SlideConverterManaged;
using System;
using System.Runtime.InteropServices;
using SlideConverter2;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;
using _calvoNor.Localization.Xliff;
using SlideConverterManaged.XliffEnums;

public class FormatChecker : IDisposable
{
	/// <summary>
	/// Null if the constructor failed or after Dispose; every method dereferences it inside its try
	/// block, so a null here becomes a logged exception and a failure result.
	/// </summary>
	private SlideConverter2.wrapper.DirectoryInfoTDH? m_FormatChecker;

	public FormatChecker()
	{
		try
		{
			m_FormatChecker = new SlideConverter2.wrapper.DirectoryInfoTDHClass();
		}
		catch (Exception ex)
		{
			ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);
		}
	}
	public SlideConverterManagedInterface.SlideFormat GetSlideFormat(string strFullPath)
	{
		SlideConverter2.wrapper.TDH_FILE_FORMAT eFileFormat = SlideConverter2.wrapper.TDH_FILE_FORMAT.FF_UNKNOWN;

		try
		{
			m_FormatChecker!.CheckFileFormat(strFullPath, ref eFileFormat);
			// The cast keeps the number, so SlideFormat and TDH_FILE_FORMAT must give each format
			// the same value; if the native call leaves the value untouched, FF_UNKNOWN's number
			// is returned.
			return (SlideConverterManagedInterface.SlideFormat)eFileFormat;
		}
		catch (Exception ex)
		{
			ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);
		}

		// Reached only after an exception was logged, so FORMAT_ANY also serves as the failure
		// marker.
		return SlideConverterManagedInterface.SlideFormat.FORMAT_ANY;
	}
	public SlideConverterManagedInterface.SlideFormat GetTiffFormat(string strFullPath)
	{
		SlideConverter2.wrapper.TDH_FILE_FORMAT eFileFormat = SlideConverter2.wrapper.TDH_FILE_FORMAT.FF_UNKNOWN;

		try
		{
			m_FormatChecker!.CheckTiffFormat(strFullPath, ref eFileFormat);
			return (SlideConverterManagedInterface.SlideFormat)eFileFormat;
		}
		catch (Exception ex)
		{
			ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);
		}

		return SlideConverterManagedInterface.SlideFormat.FORMAT_ANY;
	}
	public bool GetMasterFilesOfSlidesInDirectory(string strDirectory, SlideConverterManagedInterface.SlideFormat eSlideFormat, bool bDedicatedMasterFiles, out object? oMasterFiles)
	{
		// Cleared first so every return path, including the early one, leaves the out value
		// assigned; the native call then fills it by ref.
		oMasterFiles = null;

		if (string.IsNullOrWhiteSpace(strDirectory))
		{
			return false;
		}

		try
		{
			m_FormatChecker!.GetMasterFilesOfSlidesInDirectory(strDirectory, (SlideConverter2.wrapper.TDH_FILE_FORMAT)eSlideFormat, bDedicatedMasterFiles, ref oMasterFiles);
		}
		catch (Exception ex)
		{
			ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);

			return false;
		}

		// True only means the native call did not throw; the caller still has to inspect
		// oMasterFiles.
		return true;
	}
	public bool GetInvolvedFilesOfMasterFileInDirectory(string strDirectory, string strMasterFile, int iTimeSeriesIndex, SlideConverterManagedInterface.SlideFormat eSlideFormat, out object? oFiles)
	{
		oFiles = null;

		if (string.IsNullOrWhiteSpace(strDirectory))
		{
			return false;
		}

		try
		{
			m_FormatChecker!.GetInvolvedFilesOfMasterFileInDirectory(strDirectory, strMasterFile, iTimeSeriesIndex, (SlideConverter2.wrapper.TDH_FILE_FORMAT)eSlideFormat, ref oFiles);
		}
		catch (Exception ex)
		{
			ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);

			return false;
		}

		return true;
	}
	public bool FastFormatChecking(bool bEnable)
	{
		// Two rows of one column each: row 0 holds the parameter key and row 1 its value, so
		// enabling sends {{CONVERTPARA_TIFFFASTFORMATCHECKING},{1}} and disabling sends 0 in the
		// second row.
		object[,] Parameters = { { SlideConverter2.wrapper.TDH_CONVERT_PARAMETERS.CONVERTPARA_TIFFFASTFORMATCHECKING }, { bEnable ? 1 : 0 } };

		try
		{
			m_FormatChecker!.SetMetadata(Parameters);
		}
		catch (Exception ex)
		{
			ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);

			return false;
		}

		return true;
	}
	public bool FormatCheckFocus(SlideConverterManagedInterface.SlideFormat format)
	{
		// Same key/value layout as FastFormatChecking, but the value row carries the SlideFormat
		// value boxed as it is, without the cast the other methods use.
		object[,] Parameters = { { SlideConverter2.wrapper.TDH_CONVERT_PARAMETERS.CONVERTPARA_TIFFFORMATCHECKFOCUS }, { format } };

		try
		{
			m_FormatChecker!.SetMetadata(Parameters);
		}
		catch (Exception ex)
		{
			ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);

			return false;
		}

		return true;
	}

	public static void ConfigureServices(IServiceCollection services)
	{
		services.AddXliffStringLocalization(false, (options) =>
		{
			options.AddMapping(typeof(SHAREDRESOURCES), "SLIDECONVERTERSHAREDLANGUAGEFILES/SHAREDRESOURCES.RESX", "SlideConverterShared", false, false);
		});
	}

	#region IDisposable Support
	private bool disposedValue = false;

	protected virtual void Dispose(bool disposing)
	{
		if (!disposedValue)
		{
			try
			{
				// Runs whether disposing is true or false, so the finalizer path also releases the
				// native object.
				if (m_FormatChecker != null)
				{
					if (Marshal.IsComObject(m_FormatChecker))
					{
						Marshal.FinalReleaseComObject(m_FormatChecker);
					}
					m_FormatChecker = null;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);
			}

			// Set even when the release threw, so a failed release is logged once and not retried.
			disposedValue = true;
		}
	}

	~FormatChecker()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	#endregion
}
