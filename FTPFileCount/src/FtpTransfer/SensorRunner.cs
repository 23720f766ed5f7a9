/*
 * Command-line entry point that counts files in an FTP directory tree and reports the count
 * through Globals. Main runs ParseArguments, ConfigureSecurity and Run in that order and hands any
 * exception to Globals.HandleError. All settings sit in static fields that ParseArguments fills
 * and that Run and ScanDirectory read. ScanDirectory walks the tree with the shared FtpClient and
 * counts files that pass the include and exclude extension filters. With /d, each file's path,
 * size and date line is compared with the listing saved by the previous run, and the new listing
 * is written back, so only new or changed files count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using CustomSensors;
using Microsoft.VisualBasic.CompilerServices;

namespace FtpTransfer
{
	internal static class SensorRunner
	{
		private static readonly DebugWriter _Writer = new DebugWriter();

		/// <summary>
		/// Replaced in Run by a client built from the parsed settings.
		/// </summary>
		private static FtpClient ftp = new FtpClient();
		private static string sensorName = string.Empty;

		private static string userName = string.Empty;

		private static string password = string.Empty;

		private static string target = string.Empty;

		private static string host = string.Empty;

		private static bool useSsl = false;

		private static bool usePassive = false;

		private static string remotePath = string.Empty;

		private static string includeFilter = string.Empty;

		private static string excludeFilter = string.Empty;

		private static int fileCount = 0;

		/// <summary>
		/// Starts as one empty string, the same value ReadPreviousDirListing returns when no saved
		/// file exists; Run treats that as having no earlier listing.
		/// </summary>
		private static string[] previousListing = new string[] { string.Empty };

		/// <summary>
		/// Collects a detail line per file (only with /d) plus the plain path of every file; it is
		/// saved only with /d.
		/// </summary>
		private static List<string> currentListing = new List<string>();

		private static bool compareWithPrevious = false;

		private static bool recursive = false;

		[STAThread()]
		public static void Main()
		{
			try
			{
				ParseArguments();
				ConfigureSecurity();
				Run();
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Globals.HandleError(ex, _Writer, false);

				ProjectData.ClearProjectError();
			}
		}

		/// <summary>
		/// Sets the process-wide certificate rule and TLS versions before any request is made;
		/// FtpClient sets the same values again when SSL is on.
		/// </summary>
		private static void ConfigureSecurity()
		{
			System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
		}

		private static void ParseArguments()
		{

			ReadOnlyCollection<string> argList = FTPFileCount.My.MyProject.Application.CommandLineArgs;
			// argList is passed by reference to Globals.CheckPipe and is checked for null only
			// afterwards.
			Globals.CheckPipe(ref argList, _Writer);

			if (argList == null)
			{
				PrintHelp();
			}

			IEnumerator<string> enumerator = null;

			try
			{
				enumerator = argList.GetEnumerator();

				while (enumerator.MoveNext())
				{
					string rawArg = enumerator.Current;

					// The four bare flags must match exactly; each sets its switch and skips the
					// prefix checks below.
					switch (rawArg)
					{
						case "/d":
							{
								compareWithPrevious = true;
								continue;
							}
						case "/r":
							{
								recursive = true;
								continue;
							}
						case "/s":
							{
								useSsl = true;
								continue;
							}
						case "/p":
							{
								usePassive = true;
								continue;
							}
					}
					// "/su=" is matched only in arguments longer than 4 characters, e.g.
					// "-su=Sensor1" sets sensorName to "Sensor1".
					if (rawArg.Length > 4)
					{
						string prefix4 = rawArg.Substring(0, 4);
						switch (prefix4)
						{
							case "-su=":
							case "/su=":
								{
									sensorName = rawArg.Substring(4);
									continue;
								}
						}
					}

					// Arguments longer than 3 characters are matched on their first 4 characters,
					// e.g. "-ff=myhost" sets host to "myhost". Any other such argument becomes the
					// target, and the last one wins. Shorter unknown arguments are ignored.
					if (rawArg.Length > 3)
					{
						string prefix4 = rawArg.Substring(0, 4);
						switch (prefix4)
						{
							case "-pw=":
							case "/pw=":
								{
									includeFilter = rawArg.Substring(4);
									break;
								}
							case "-lf=":
							case "/lf=":
								{
									excludeFilter = rawArg.Substring(4);
									break;
								}
							case "-fu=":
							case "/fu=":
								{
									userName = rawArg.Substring(4);
									break;
								}
							case "-fp=":
							case "/fp=":
								{
									password = rawArg.Substring(4);
									break;
								}
							case "-ff=":
							case "/ff=":
								{
									host = rawArg.Substring(4);
									break;
								}
							case "-ft=":
							case "/ft=":
								{
									remotePath = rawArg.Substring(4);
									break;
								}
							default:
								{
									target = rawArg;
									break;
								}
						}
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}

			_Writer.Init(argList, new string[] { userName, password }, true);

			// Non-short-circuit operators evaluate every test. Help is shown when the user name,
			// password or sensor name is empty, or when both target and host + remote path are
			// empty.
			if (Operators.CompareString(userName, string.Empty, false) == 0 | Operators.CompareString(password, string.Empty, false) == 0 | Operators.CompareString(sensorName, string.Empty, false) == 0 | ((Operators.CompareString(target, string.Empty, false) == 0) & (Operators.CompareString(host + remotePath, string.Empty, false) == 0)))
			{
				PrintHelp();
			}

			// The target gets a trailing "/", loses every "//", "\/" and "\\" sequence, and has
			// its remaining backslashes turned into "/", e.g. "myhost\data" becomes
			// "myhost/data/".
			if (!target.EndsWith("/"))
			{
				target += "/";
			}

			target = target.Replace("//", "").Replace("\\/", "").Replace("\\\\", "");

			target = target.Replace("\\", "/");

			// Only when neither -ff nor -ft was given, the target is split at its first "/":
			// "myhost/data/" gives host "myhost" and remote path "/data/".
			if (Operators.CompareString(host, string.Empty, false) == 0 && Operators.CompareString(remotePath, string.Empty, false) == 0)
			{
				host = target.Split(new[] { '/' })[0];
				remotePath = target.Substring(host.Length);
			}


			// The remote path is forced to start and end with "/", e.g. "data" becomes "/data/"
			// and an empty path becomes "/".
			if (!remotePath.StartsWith("/"))
			{
				remotePath = "/" + remotePath;
			}
			if (!remotePath.EndsWith("/"))
			{
				remotePath += "/";
			}

			// Removes every "!?", "!!" and "!*" sequence from both filter strings.
			excludeFilter = excludeFilter.Replace("!?", "").Replace("!!", "").Replace("!*", "");
			includeFilter = includeFilter.Replace("!?", "").Replace("!!", "").Replace("!*", "");

			// The password is formatted after Writer.Init and the help check but before Run builds
			// the FtpClient, so the client receives the formatted value.
			password = CustomSensors.Globals.FormatString(password);
		}

		/// <summary>
		/// The list is lowercased, split on commas, and a dot is prepended where it is missing; the
		/// filename matches when its lowercased form ends with any entry. For "xml,.TXT",
		/// "Report.txt" matches ".txt". Spaces are not trimmed, so "xml, txt" yields ". txt". An
		/// empty list returns isOptional, so an empty include filter passes everything and an empty
		/// exclude filter excludes nothing.
		/// </summary>
		private static bool MatchesFilter(string filename, string extensionsString, bool isOptional)
		{
			// means no filter has been placed, so all files are included
			if (extensionsString.Length == 0)
			{
				return isOptional;
			}

			string[] extensions = extensionsString.ToLower().Split(new[] { ',' });

			foreach (var extension_loopVariable in extensions)
			{
				var extension = extension_loopVariable;

				if (!extension.StartsWith("."))
				{
					extension = "." + extension;
				}

				// do the filter check - only case insensitive checks on extension name
				if (filename.ToLower().EndsWith(extension))
				{
					return true;
				}
			}

			// not found return false
			return false;
		}

		/// <summary>
		/// Calls itself once per subdirectory when /r is set. Each call issues its own detailed
		/// listing, which also updates the client's current directory.
		/// </summary>
		private static void ScanDirectory(string remotedir)
		{
			_Writer.AppendLine(string.Format("Entering FTP Directory: {0}", remotedir), true);

			foreach (var ftpFile in ftp.ListDetails(remotedir, _Writer))
			{
				// if this is a file then we need to build the directory listing information string and add it to the files list
				switch (ftpFile.Filetype)
				{
					case FtpEntry.EntryKind.File:
						{
							_Writer.AppendLine(string.Format("FTP File: '{0}'", ftpFile.FtpPath), true);

							// build the file directory listing string that gets added to the file directory listing
							string datestring = string.Empty;

							// Uses the parsed date when one exists and otherwise the raw date
							// text, so the detail line stays comparable between runs.
							if (DateTime.Compare(ftpFile.FileDateTime, DateTime.MinValue) != 0)
							{
								datestring = string.Format("{0} : {1} - {2}", ftpFile.FtpPath, ftpFile.FileSizeBytes, ftpFile.FileDateTime);
							}
							else
							{
								datestring = string.Format("{0} : {1} - {2}", ftpFile.FtpPath, ftpFile.FileSizeBytes, ftpFile.FileDateString);
							}


							// first of all add the string to the list so we have a complete FTP site directory listing
							if (compareWithPrevious)
							{
								currentListing.Add(datestring);
							}

							// our main processing now...
							// check if the file match the specified filter
							if (MatchesFilter(ftpFile.FullName, includeFilter, isOptional: true) && !MatchesFilter(ftpFile.FullName, excludeFilter, isOptional: false))
							{
								// If the -d flag was passed then we only want to count files that have changed from the last iteration
								if (Array.IndexOf(previousListing, datestring) < 0 | !compareWithPrevious)
								{
									fileCount += 1;
									_Writer.AppendLine(" - Counted", true);
								}
								else
								{
									_Writer.AppendLine(" - Already in File Directory Listing", true);
								}
							}

							// The plain path is recorded for every file, whether or not it passed
							// the filters.
							currentListing.Add(ftpFile.FtpPath);

							break;
						}
					case FtpEntry.EntryKind.Directory:
						{
							// "." and ".." are skipped to avoid loops; the "/" appended to the
							// child path keeps BuildDirectoryUrl's leading-slash rule satisfied.
							if (Operators.CompareString(ftpFile.Filename, ".", false) != 0 & Operators.CompareString(ftpFile.Filename, "..", false) != 0 & recursive)
							{
								ScanDirectory(ftpFile.FtpPath + "/");
							}

							break;
						}
				}
			}
		}

		private static void Run()
		{

			ftp = new FtpClient(host, userName, password, useSsl, usePassive);

			// if we need to compare to the previous file directory then get it now
			if (compareWithPrevious)
			{
				// The saved listing is read before scanning, so the scan's own write cannot affect
				// the comparison.
				previousListing = ReadPreviousDirListing();
			}



			// clear the current file count, and the newly created file directory listing
			// we do this so that it's empty each time the method is called in case
			// this is the second time the application is being run
			currentListing.Clear();
			fileCount = 0;

			// this populates the file list with the new directory listing
			ScanDirectory(remotePath);

			// if we need to compare to the previous file directory then save it back now
			if (compareWithPrevious)
			{
				// The new listing is saved before any report, so it replaces the old one even when
				// this run reports 0.
				WriteLatestDirListing(currentListing);
			}

			// Messages contain the literal "." when no filter is set, or "filtered" when either
			// filter is set.
			var filter = ".";
			if ((includeFilter + excludeFilter).Length > 0)
			{
				filter = "filtered";
			}

			// The checks run in order and the first match reports and returns. With /d and an
			// empty saved listing (no file, an empty file or an empty first line), 0 is reported
			// whatever was counted, so the first run only stores the listing it compares against
			// next time.
			if (compareWithPrevious && (previousListing.Length == 0 || Operators.CompareString(previousListing[0], string.Empty, false) == 0))
			{
				Globals.ExitToPRTG(0, "Nothing new on server. No files were found where the latest last modified date is newer than the last check.", default(Globals.eReturn), false, _Writer);
				return;
			}

			if (fileCount > 0 && compareWithPrevious)
			{
				Globals.ExitToPRTG(fileCount, string.Format("{0} Files Have Been Updated Since Last Check", filter), default(Globals.eReturn), false, _Writer);
				return;
			}

			if (fileCount > 0)
			{
				Globals.ExitToPRTG(fileCount, string.Format("There are {0} Files On The Site", filter), default(Globals.eReturn), false, _Writer);
				return;
			}

			if (fileCount == 0 && compareWithPrevious)
			{
				Globals.ExitToPRTG(fileCount, string.Format("Nothing new on the server. No {0} Files Have Been Updated Since Last Check", filter), default(Globals.eReturn), false, _Writer);
				return;
			}

			if (fileCount == 0)
			{
				Globals.ExitToPRTG(fileCount, string.Format("There are 0 {0} Files on the server.", filter), default(Globals.eReturn), false, _Writer);
			}
		}

		/// <summary>
		/// The saved listing's location comes from the sensor name, so each sensor keeps its own
		/// listing.
		/// </summary>
		private static string[] ReadPreviousDirListing()
		{
			string[] result;
			string fileDirListingPath = Globals.GetLogFile(sensorName);
			if (File.Exists(fileDirListingPath))
			{
				result = File.ReadAllLines(fileDirListingPath);
			}
			else
			{
				// create an array to hold a default value
				result = new[] { string.Empty };

			}

			return result;
		}

		private static void WriteLatestDirListing(List<string> results)
		{
			File.WriteAllLines(Globals.GetLogFile(sensorName), results.ToArray());
		}

		/// <summary>
		/// Same rule as FtpClient: a certificate is accepted only with no SSL policy errors.
		/// </summary>
		private static bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		/// <summary>
		/// Collects note lines and passes them, with an example command line, to Globals.ShowHelp.
		/// </summary>
		private static void PrintHelp()
		{
			var lines = new List<string>();

			lines.Add("Notes: ");
			lines.Add("You can only use http as a target.");
			lines.Add("For correcting timeout errors, please create a new FTP sensor and set scanning interval to 5 minutes or above.");
			lines.Add("XML");
			lines.Add(@"<prtg>
 <result>
  <File>05_Jul_2006_10_54_patch_1_4_30.zip</File>
  <Size>15424249</Size>
 </result>
</prtg>");
			lines.Add(@"<prtg>
 <text>OK</text>
 <result>
  <channel>Files</channel>
  <value>22</value>
  <unit>Count</unit>
 </result>
 <result>
  <channel>Bytes</channel>
  <value>0</value>
  <unit>BytesDisk</unit>
 </result>
</prtg>");
			lines.Add(@"<prtg>
  <error>1</error>
  <text>There are no files on the FTP server</text>
</prtg>");
			lines.Add("Common Errors");
			lines.Add("   Please check for newest version of this sensor!");
			lines.Add("   ErrorDetails:{error-text}");
			lines.Add("   Type:{error-type} Data:{error-data}");
			lines.Add("   Details: {error-details}");
			lines.Add("The PRTG Probe needs:");
			lines.Add("  Rights to Read folder");


			Globals.ShowHelp("-cs=ftp.server.example/newfiles -fu=FTPUsername -fp=FTPPassword -ff=.xtx,.xml -ft=/myftp/data/", lines, _Writer, "Count files on remote FTP server", false, true);
		}
	}
}
