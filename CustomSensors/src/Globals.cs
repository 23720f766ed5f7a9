using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;

namespace CustomSensors
{
	/// <summary>
	/// Shared helpers of the custom EXE/XML sensors: the PRTG result and error documents on
	/// standard output with the exit code PRTG reads (0 OK, 1 warning, 2 error), help, argument
	/// input and the files a sensor keeps between runs.
	/// </summary>
	public static class Globals
	{
		public enum eReturn
		{
			OK = 0,
			PrtgWarning = 1,
			PrtgError = 2
		}

		/// <summary>
		/// Prints one channel with the value and the text. A value with a decimal point is marked
		/// as float. ExitResult ends the process at once; otherwise only the exit code is set.
		/// </summary>
		public static void ExitToPRTG(object value, string text, eReturn Result, bool ExitResult, DebugWriter writer)
		{
			string number = Convert.ToString(value, CultureInfo.InvariantCulture);
			string channel = "<channel>Value</channel><value>" + SecurityElement.Escape(number) + "</value>" + (number.Contains(".") ? "<float>1</float>" : "");
			Report("<prtg><result>" + channel + "</result><text>" + SecurityElement.Escape(text) + "</text></prtg>", Result, ExitResult, writer);
		}

		public static void HandleError(Exception ex, DebugWriter writer, bool exitIfManaged)
		{
			string data = string.Join(",", ex.Data.Keys.Cast<object>().Select(key => key + "=" + ex.Data[key]));
			string details = ex.InnerException == null ? string.Empty : ex.InnerException.Message;
			HandleError(string.Format("ErrorDetails:{0} Type:{1} Data:{2} Details: {3}", ex.Message, ex.GetType().Name, data, details), writer, exitIfManaged, false);
		}

		/// <summary>
		/// Prints the error document. The process ends at once when ExitResult is set, or when
		/// exitIfManaged is set and the sensor runs under the probe service.
		/// </summary>
		public static void HandleError(string message, DebugWriter writer, bool exitIfManaged, bool ExitResult)
		{
			Report("<prtg><error>1</error><text>" + SecurityElement.Escape(message) + "</text></prtg>", eReturn.PrtgError, ExitResult || (exitIfManaged && RunByService()), writer);
		}

		private static void Report(string document, eReturn result, bool exit, DebugWriter writer)
		{
			Console.WriteLine(document);
			Environment.ExitCode = (int)result;
			if (writer != null)
			{
				writer.AppendLine(document, true);
				writer.Save();
			}
			if (exit)
			{
				Environment.Exit((int)result);
			}
		}

		/// <summary>
		/// With no arguments on the command line, the arguments are read from piped standard
		/// input (separated by white space outside double quotes); when there are none either, args
		/// becomes null.
		/// </summary>
		public static void CheckPipe(ref ReadOnlyCollection<string> args, DebugWriter writer)
		{
			if ((args == null || args.Count == 0) && Console.IsInputRedirected)
			{
				args = new ReadOnlyCollection<string>(Regex.Matches(Console.In.ReadToEnd(), "(?:\"[^\"]*\"|\\S)+").Cast<Match>().Select(m => m.Value).ToList());
			}
			if (args != null && args.Count == 0)
			{
				args = null;
			}
		}

		/// <summary>
		/// Removes one pair of double quotes around a value, as PRTG passes values that hold
		/// spaces.
		/// </summary>
		public static string FormatString(string value)
		{
			if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
			{
				return value.Substring(1, value.Length - 2);
			}
			return value;
		}

		/// <summary>
		/// The file a sensor keeps between runs: "name.log" in the CustomSensors folder under the
		/// temp path.
		/// </summary>
		public static string GetLogFile(string sensorName)
		{
			string folder = Path.Combine(Path.GetTempPath(), "CustomSensors");
			Directory.CreateDirectory(folder);
			return Path.Combine(folder, sensorName + ".log");
		}

		/// <summary>
		/// True when the sensor runs without a user session, as under the probe service.
		/// </summary>
		public static bool RunByService()
		{
			return !Environment.UserInteractive;
		}

		/// <summary>
		/// True when the host (leading backslashes of a UNC name are ignored) resolves to a
		/// loopback address or an address of this machine.
		/// </summary>
		public static bool IsLocalIpAddress(string host)
		{
			try
			{
				IPAddress[] hostAddresses = Dns.GetHostAddresses(host.TrimStart('\\'));
				IPAddress[] localAddresses = Dns.GetHostAddresses(Dns.GetHostName());
				return hostAddresses.Any(address => IPAddress.IsLoopback(address) || localAddresses.Contains(address));
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Prints the title, the usage line and the notes (as a PRTG error document when
		/// asPrtgError is set) and, with exitProcess, ends the process with the error code.
		/// </summary>
		public static void ShowHelp(string usage, List<string> lines, DebugWriter writer, string title, bool asPrtgError, bool exitProcess)
		{
			string exe = Path.GetFileName(AppDomain.CurrentDomain.FriendlyName);
			if (asPrtgError)
			{
				HandleError(title + " Usage: " + exe + " " + usage, writer, false, exitProcess);
				return;
			}
			Console.WriteLine(title);
			Console.WriteLine("Usage: " + exe + " " + usage);
			foreach (string line in lines)
			{
				Console.WriteLine(line);
			}
			Environment.ExitCode = (int)eReturn.PrtgError;
			if (exitProcess)
			{
				Environment.Exit((int)eReturn.PrtgError);
			}
		}
	}
}
