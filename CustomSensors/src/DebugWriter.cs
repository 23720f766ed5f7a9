using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CustomSensors
{
	/// <summary>
	/// Collects a sensor's debug lines, with the given secrets masked, and writes them to the
	/// sensor's debug log file (Globals.GetLogFile of the program name plus "_debug") when the
	/// sensor reports its result.
	/// </summary>
	public sealed class DebugWriter
	{
		private readonly StringBuilder lines = new StringBuilder();

		private string[] secrets = new string[0];

		private bool enabled;

		public void Init(IEnumerable<string> args, string[] secrets, bool enabled)
		{
			this.secrets = secrets ?? new string[0];
			this.enabled = enabled;
			AppendLine("Arguments: " + string.Join(" ", args ?? new string[0]), true);
		}

		public void AppendLine(string text, bool withTime)
		{
			if (!enabled)
			{
				return;
			}
			foreach (string secret in secrets)
			{
				if (!string.IsNullOrEmpty(secret))
				{
					text = text.Replace(secret, "***");
				}
			}
			lines.AppendLine(withTime ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text : text);
		}

		/// <summary>
		/// Writes the collected lines to the debug log; a log that cannot be written is skipped so
		/// that the sensor's result still reaches PRTG.
		/// </summary>
		public void Save()
		{
			if (!enabled)
			{
				return;
			}
			try
			{
				File.WriteAllText(Globals.GetLogFile(AppDomain.CurrentDomain.FriendlyName + "_debug"), lines.ToString());
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}
	}
}
