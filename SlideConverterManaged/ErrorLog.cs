namespace ErrorLog;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// Where a log entry comes from, taken by the compiler at the call of GetCurrent.
/// </summary>
public sealed class CallerInfo
{
	public string MemberName { get; private set; } = "";
	public string FilePath { get; private set; } = "";
	public int LineNumber { get; private set; }

	public static CallerInfo GetCurrent([CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
	{
		return new CallerInfo { MemberName = memberName, FilePath = filePath, LineNumber = lineNumber };
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0} ({1}:{2})", MemberName, Path.GetFileName(FilePath), LineNumber);
	}
}

/// <summary>
/// Appends entries to one log file. Callers log from catch blocks, worker threads and finalizers,
/// so writing is serialized and never throws.
/// </summary>
public sealed class ErrorLogSingleton
{
	public static ErrorLogSingleton Instance { get; } = new ErrorLogSingleton();

	private readonly object m_Lock = new object();

	public string LogFilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Converter", "ErrorLog.txt");

	private ErrorLogSingleton()
	{
	}

	public void AddExceptionToLogFile(CallerInfo caller, Exception? ex)
	{
		Write(caller, ex?.ToString() ?? "(no exception object)");
	}

	public void AddStringLogToFile(CallerInfo caller, string format, params object[] args)
	{
		string text;
		try
		{
			text = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
		}
		catch (FormatException)
		{
			text = format;
		}
		Write(caller, text);
	}

	private void Write(CallerInfo caller, string text)
	{
		try
		{
			lock (m_Lock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath)!);
				File.AppendAllText(LogFilePath, string.Format(CultureInfo.InvariantCulture, "{0:o} [{1}] {2}{3}", DateTime.Now, caller, text, Environment.NewLine));
			}
		}
		catch
		{
			// Logging must never throw into its caller.
		}
	}
}
