using System.Linq;

namespace ElbeVik
{
	/// <summary>
	/// Enhancement to logging for bugs/issues enhancements with better control.
	/// Allowance to control the current loglevel and what is is should and should not record.
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Severe errors that cause premature termination. 
		/// Expect these to be immediately visible on a status console.
		/// </summary>
		bool Fatal(string text);

		/// <summary>
		/// Any error that is fatal to the operation, but not to the service or application
		/// (can't open a required file, missing data, etc.). 
		/// These errors will force user (administrator, or direct user) 
		/// intervention.
		/// </summary>
		bool Error(string text);

		/// <summary>
		/// Anything that can potentially cause application oddities, but for which the application is automatically recovering. 
		/// (Such as switching from a primary to backup server, retrying an operation, missing secondary data, etc.)
		/// </summary>
		bool Warning(string text);

		/// <summary>
		/// Generally useful information to log (service start/stop, configuration assumptions, etc.).
		/// </summary>
		bool Info(string text);

		/// <summary>
		/// Information that is diagnostically helpful to people more than just developers 
		/// (IT, sysadmins, etc.).
		/// </summary>
		bool Debug(string text);

		/// <summary>
		/// Everything is logged on the "Verbose" Log Level so you can monitor specific bug things.
		/// </summary>
		bool Verbose(string text);

		// Helpers
		bool IsValidLogLevel(string levelText);

		/// <summary>
		/// Gets the Current Log Level as a string eg. "Verbose" or "None"
		/// </summary>
		string GetLogLevel();

		/// <summary>
		/// Sets the new Log Level as a string eg "verbose", "ERROR", "debug" or "none"
		/// </summary>
		bool SetLogLevel(string levelName);
	}
}
