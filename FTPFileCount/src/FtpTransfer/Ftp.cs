/*
 * Wraps FtpWebRequest to list, upload, download, size, rename and delete entries on one FTP host,
 * and parses detailed listings into a list of entries. Each operation resolves its path against
 * the base path, prefixes the host URL and sends a fresh request from CreateRequest, which carries
 * the stored credentials, SSL and passive settings. Listing calls record the directory they
 * queried in shared state, so FtpListing can attach it to every parsed entry. Most probing and
 * mutating methods turn request failures into a false result, while downloads and size lookups let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using CustomSensors;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace FtpTransfer
{
	public sealed class FtpClient
	{
		private const string DefaultDirectorySeparator = "/";

		/// <summary>
		/// The CR+LF pair; listing methods collapse it to a single CR before splitting lines.
		/// </summary>
		public string NewLine = Convert.ToString(Convert.ToChar(13)) + Convert.ToString(Convert.ToChar(10));

		public char CarriageReturn = Convert.ToChar(13);

		public char LineFeed = Convert.ToChar(10);

		/// <summary>
		/// Set by BuildDirectoryUrl on every listing call and handed to FtpListing; empty until the
		/// first listing.
		/// </summary>
		private string currentDirectory = string.Empty;

		private bool useSsl;

		private bool usePassive;

		private string hostName;

		private string userName;

		private string password;

		/// <summary>
		/// Defaults to the root; SetBasePath only accepts values starting with "/", and GetBasePath
		/// adds a trailing "/", so relative names join as base + name.
		/// </summary>
		private string basePath = DefaultDirectorySeparator;

		public FtpClient()
		{
		}

		public FtpClient(string host)
		{
			hostName = host;
		}

		public FtpClient(string host, string user, string pass, bool ssl, bool passive)
		{
			hostName = host;
			userName = user;
			password = pass;
			useSsl = ssl;
			usePassive = passive;
		}

		/// <summary>
		/// Line breaks are normalised to CR, trailing CRs are trimmed and the text is split on CR,
		/// e.g. "a.txt\r\nb.txt\r\n" becomes "a.txt\rb.txt" and then ["a.txt","b.txt"]. An empty
		/// response yields a list holding one empty string.
		/// </summary>
		public List<string> ListNames(string directory)
		{
			System.Net.FtpWebRequest request = CreateRequest(BuildDirectoryUrl(directory));
			request.Method = WebRequestMethods.Ftp.ListDirectory;
			string listing = ReadResponse(request);
			listing = listing.Replace(NewLine, Conversions.ToString(CarriageReturn)).TrimEnd(CarriageReturn);
			var names = new List<string>();
			names.AddRange(listing.Split(CarriageReturn));
			return names;
		}

		/// <summary>
		/// BuildDirectoryUrl runs while the request is built, so currentDirectory already holds the
		/// queried directory when FtpListing receives it. The raw text goes to the writer before
		/// normalisation, and only when a writer is given.
		/// </summary>
		public FtpListing ListDetails(string directory, DebugWriter writer)
		{
			System.Net.FtpWebRequest request = CreateRequest(BuildDirectoryUrl(directory));
			request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
			string listing = ReadResponse(request);
			if (writer != null)
			{
				writer.AppendLine("RAW DIR LISTING:", true);
				writer.AppendLine(listing, true);
				writer.AppendLine("END RAW", true);
			}
			listing = listing.Replace(NewLine, Conversions.ToString(CarriageReturn)).TrimEnd(CarriageReturn);
			return new FtpListing(listing, currentDirectory);
		}

		public bool UploadFile(string localPath, string targetPath)
		{
			if (!System.IO.File.Exists(localPath))
				throw new ApplicationException("The file \"" + localPath + "\" cannot be found");
			var localFile = new System.IO.FileInfo(localPath);
			return UploadFileTo(localFile, targetPath);
		}

		/// <summary>
		/// Target resolution: a blank target gives base path + local file name; a target containing
		/// "/" is used as an absolute path with a leading slash ensured; anything else is appended
		/// to the base path. With base "/in/", "x.csv" gives "/in/x.csv" and "out/x.csv" gives
		/// "/out/x.csv".
		/// </summary>
		public bool UploadFileTo(System.IO.FileInfo localFile, string targetPath)
		{
			var remotePath = default(string);
			if (Operators.CompareString(targetPath.Trim(), string.Empty, false) == 0)
			{
				remotePath = GetBasePath() + localFile.Name;
			}
			else if (targetPath.Contains(DefaultDirectorySeparator))
			{
				remotePath = EnsureLeadingSlash(targetPath);
			}
			else
			{
				remotePath = GetBasePath() + targetPath;
			}
			string url = GetHostUrl() + remotePath;
			System.Net.FtpWebRequest request = CreateRequest(url);
			request.Method = WebRequestMethods.Ftp.UploadFile;
			request.UseBinary = true;
			request.ContentLength = localFile.Length;
			// The file is copied in 2048-byte chunks. The loop ends on the first read that returns
			// fewer than 2048 bytes, e.g. a 5000-byte file reads 2048, 2048 and 904.
			var buffer = new byte[2048];
			int bytesRead;
			using (System.IO.FileStream source = localFile.OpenRead())
			{
				try
				{
					using (System.IO.Stream target = request.GetRequestStream())
					{
						do
						{
							bytesRead = source.Read(buffer, 0, 2048);
							target.Write(buffer, 0, bytesRead);
						}
						while (bytesRead >= 2048);
						target.Close();
					}
				}
				catch (Exception ex)
				{
					// A failed request or transfer reports false.
					ProjectData.SetProjectError(ex);
					ProjectData.ClearProjectError();
					return false;
				}
				finally
				{
					source.Close();
				}
			}
			request = null;
			return true;
		}

		/// <summary>
		/// Wraps the local path in a FileInfo; existence and overwrite checks happen in
		/// DownloadToFile.
		/// </summary>
		public bool DownloadFile(string remotePath, string localPath, bool overwrite)
		{
			var localFile = new System.IO.FileInfo(localPath);
			return DownloadToFile(remotePath, localFile, overwrite);
		}

		/// <summary>
		/// Downloads from the entry's FtpPath, which is resolved like any other remote path.
		/// </summary>
		public bool DownloadEntry(FtpEntry entry, string localPath, bool overwrite)
		{
			return DownloadFile(entry.FtpPath, localPath, overwrite);
		}

		public bool DownloadEntryTo(FtpEntry entry, System.IO.FileInfo localFile, bool overwrite)
		{
			return DownloadToFile(entry.FtpPath, localFile, overwrite);
		}

		/// <summary>
		/// The overwrite check runs before the empty-path check, so an existing local file with
		/// overwrite false throws even when the remote path is blank. The local file is only opened
		/// with FileMode.Create after the response arrives, so a failed request leaves an existing
		/// local file untouched.
		/// </summary>
		public bool DownloadToFile(string remotePath, System.IO.FileInfo localFile, bool overwrite)
		{
			if (localFile.Exists && !overwrite)
			{
				throw new ApplicationException("File already exists and overwrite is false");
			}
			if (Operators.CompareString(remotePath.Trim(), string.Empty, false) == 0)
			{
				throw new ApplicationException("Remote file path is empty");
			}
			var path = default(string);
			if (remotePath.Contains(DefaultDirectorySeparator))
			{
				path = EnsureLeadingSlash(remotePath);
			}
			else
			{
				path = GetBasePath() + remotePath;
			}
			string url = GetHostUrl() + path;
			System.Net.FtpWebRequest request = CreateRequest(url);
			request.Method = WebRequestMethods.Ftp.DownloadFile;
			request.UseBinary = true;
			using (System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse())
			{
				using (System.IO.Stream input = response.GetResponseStream())
				{
					using (System.IO.FileStream output = localFile.Open(System.IO.FileMode.Create, System.IO.FileAccess.Write))
					{
						try
						{
							byte[] buffer = new byte[2048];
							int bytesRead = 0;
							// Reads until the response stream returns 0 bytes, which marks the end
							// of the download.
							do
							{
								bytesRead = input.Read(buffer, 0, buffer.Length);
								output.Write(buffer, 0, bytesRead);
							}
							while (bytesRead != 0);
							input.Close();
							output.Flush();
							output.Close();
						}
						catch (Exception ex)
						{
							// A failure during the copy closes and deletes the partial local file,
							// then rethrows the exception unchanged.
							ProjectData.SetProjectError(ex);
							output.Close();
							localFile.Delete();
							throw;
						}
					}
					input.Close();
				}
				response.Close();
			}
			// Only reached without an exception, so this method never returns false.
			return true;
		}

		/// <summary>
		/// Probes by requesting a name listing of the resolved path. Any exception, including
		/// network or login errors, reads as "does not exist".
		/// </summary>
		public bool DirectoryExists(string directory)
		{
			bool result;
			string url = GetHostUrl() + ResolvePath(directory);
			System.Net.FtpWebRequest request = CreateRequest(url);
			request.Method = WebRequestMethods.Ftp.ListDirectory;
			try
			{
				ReadResponse(request);
				result = true;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				result = false;
				ProjectData.ClearProjectError();
			}
			return result;
		}

		public bool FileExists(string path)
		{
			bool result;
			try
			{
				GetFileSize(path);
				result = true;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				// Only a WebException whose reply is 550 (file unavailable) maps to false. Any
				// other failure propagates to the caller.
				if (ex is System.Net.WebException webError && webError.Response is System.Net.FtpWebResponse reply && reply.StatusCode == System.Net.FtpStatusCode.ActionNotTakenFileUnavailable)
				{
					result = false;
					ProjectData.ClearProjectError();
				}
				else
				{
					throw;
				}
			}
			return result;
		}

		/// <summary>
		/// Resolves the path like ResolvePath, runs the size request through ReadResponse, then
		/// reads ContentLength from the response of the same request object. Errors are not caught
		/// here, which FileExists relies on.
		/// </summary>
		public long GetFileSize(string path)
		{
			var remotePath = default(string);
			if (path.Contains(DefaultDirectorySeparator))
			{
				remotePath = EnsureLeadingSlash(path);
			}
			else
			{
				remotePath = GetBasePath() + path;
			}
			string url = GetHostUrl() + remotePath;
			System.Net.FtpWebRequest request = CreateRequest(url);
			request.Method = WebRequestMethods.Ftp.GetFileSize;
			ReadResponse(request);
			return GetContentLength(request);
		}

		/// <summary>
		/// A missing source throws FileNotFoundException, and an identical or already existing
		/// target throws ApplicationException. Only a failure of the rename request itself returns
		/// false. RenameTo receives the resolved target with its leading slash.
		/// </summary>
		public bool RenameFile(string oldName, string newName)
		{
			bool result;
			string source = ResolvePath(oldName);
			if (!FileExists(source))
			{
				throw new System.IO.FileNotFoundException("The file \"" + source + "\" cannot be found");
			}
			string target = ResolvePath(newName);
			if (Operators.CompareString(target, source, false) == 0)
			{
				throw new ApplicationException("Cannot rename to same filename");
			}
			if (FileExists(target))
			{
				throw new ApplicationException("Cannot rename file - a file named \"" + target + "\" already exists");
			}
			string url = GetHostUrl() + source;
			System.Net.FtpWebRequest request = CreateRequest(url);
			request.Method = WebRequestMethods.Ftp.Rename;
			request.RenameTo = target;
			try
			{
				ReadResponse(request);
				result = true;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				result = false;
				ProjectData.ClearProjectError();
			}
			return result;
		}

		/// <summary>
		/// Any failure of the delete request, including a missing file, returns false instead of
		/// throwing.
		/// </summary>
		public bool DeleteFile(string path)
		{
			bool result;
			string url = GetHostUrl() + ResolvePath(path);
			System.Net.FtpWebRequest request = CreateRequest(url);
			request.Method = WebRequestMethods.Ftp.DeleteFile;
			try
			{
				ReadResponse(request);
				result = true;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				result = false;
				ProjectData.ClearProjectError();
			}
			return result;
		}

		/// <summary>
		/// As with DeleteFile, any failure of the remove-directory request returns false.
		/// </summary>
		public bool DeleteDirectory(string path)
		{
			bool result;
			string url = GetHostUrl() + ResolvePath(path);
			System.Net.FtpWebRequest request = CreateRequest(url);
			request.Method = WebRequestMethods.Ftp.RemoveDirectory;
			try
			{
				ReadResponse(request);
				result = true;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				result = false;
				ProjectData.ClearProjectError();
			}
			return result;
		}

		/// <summary>
		/// KeepAlive is off, so each request uses its own connection. With SSL on, the certificate
		/// callback and TLS versions are set on ServicePointManager, which affects the whole
		/// process, and passive mode is forced on whatever usePassive holds.
		/// </summary>
		private System.Net.FtpWebRequest CreateRequest(string url)
		{
			var request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(url);
			request.Credentials = GetCredentials();
			request.KeepAlive = false;
			request.UsePassive = usePassive;
			if (useSsl)
			{
				System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
				request.EnableSsl = true;
				request.UsePassive = true;
			}
			return request;
		}

		private bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			// A server certificate is accepted only when there are no SSL policy errors of any
			// kind.
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}

		private System.Net.ICredentials GetCredentials()
		{
			// Credentials are built fresh for each request, with the anonymous fallback from
			// GetUserName.
			return new System.Net.NetworkCredential(GetUserName(), GetPassword());
		}

		/// <summary>
		/// Any "/" anywhere marks the path as absolute, e.g. "a/b.txt" becomes "/a/b.txt", while
		/// "b.txt" with base "/in/" becomes "/in/b.txt".
		/// </summary>
		private string ResolvePath(string path)
		{
			var result = default(string);
			if (path.Contains(DefaultDirectorySeparator))
			{
				result = EnsureLeadingSlash(path);
			}
			else
			{
				result = GetBasePath() + path;
			}
			return result;
		}

		private string EnsureLeadingSlash(string path)
		{
			var result = default(string);
			if (path.StartsWith(DefaultDirectorySeparator))
			{
				result = path;
			}
			else
			{
				result = DefaultDirectorySeparator + path;
			}
			return result;
		}

		/// <summary>
		/// An empty directory means the base path; otherwise only a leading "/" is checked. Both
		/// branches also update currentDirectory as a side effect.
		/// </summary>
		private string BuildDirectoryUrl(string directory)
		{
			var result = default(string);
			if (Operators.CompareString(directory, string.Empty, false) == 0)
			{
				result = GetHostUrl() + GetBasePath();
				currentDirectory = GetBasePath();
			}
			else
			{
				if (!directory.StartsWith(DefaultDirectorySeparator))
				{
					throw new ApplicationException("Directory path must start and end with a forward slash");
				}
				result = GetHostUrl() + directory;
				currentDirectory = directory;
			}
			return result;
		}

		/// <summary>
		/// Reads the whole response body as text using StreamReader's default encoding; the caller
		/// decides how to split it.
		/// </summary>
		private string ReadResponse(System.Net.FtpWebRequest request)
		{
			string result = string.Empty;
			using (System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse())
			{
				using (System.IO.Stream stream = response.GetResponseStream())
				{
					using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
					{
						result = reader.ReadToEnd();
						reader.Close();
					}
					stream.Close();
				}
				response.Close();
			}
			return result;
		}

		private long GetContentLength(System.Net.FtpWebRequest request)
		{
			long result = default;
			using (System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse())
			{
				result = response.ContentLength;
				response.Close();
			}
			return result;
		}

		public bool GetUseSsl()
		{
			return useSsl;
		}

		public void SetUseSsl(bool value)
		{
			useSsl = value;
		}

		public bool GetUsePassive()
		{
			return usePassive;
		}

		public void SetUsePassive(bool value)
		{
			usePassive = value;
		}

		public string GetHostUrl()
		{
			string result;
			if (hostName.StartsWith("ftp://"))
			{
				result = hostName;
			}
			else
			{
				result = "ftp://" + hostName;
			}
			return result;
		}

		public void SetHost(string value)
		{
			hostName = value;
		}

		/// <summary>
		/// An empty user name is replaced by "anonymous" when credentials are built.
		/// </summary>
		public string GetUserName()
		{
			string result;
			if (Operators.CompareString(userName, string.Empty, false) == 0)
			{
				result = "anonymous";
			}
			else
			{
				result = userName;
			}
			return result;
		}

		public void SetUserName(string value)
		{
			userName = value;
		}

		public string GetPassword()
		{
			return password;
		}

		public void SetPassword(string value)
		{
			password = value;
		}

		/// <summary>
		/// The returned path always ends with "/", e.g. "/in" becomes "/in/", so callers can append
		/// a file name directly.
		/// </summary>
		public string GetBasePath()
		{
			string result;
			if (basePath.EndsWith(DefaultDirectorySeparator))
			{
				result = basePath;
			}
			else
			{
				result = basePath + DefaultDirectorySeparator;
			}
			return result;
		}

		/// <summary>
		/// Only the leading slash is enforced; the trailing one is added on read by GetBasePath.
		/// </summary>
		public void SetBasePath(string value)
		{
			if (!value.StartsWith(DefaultDirectorySeparator))
			{
				throw new ApplicationException("Directory path should start with forward slash");
			}
			basePath = value;
		}
	}

	/// <summary>
	/// A list of parsed FtpEntry records, with helpers to filter entries by kind and extension and
	/// to look names up.
	/// </summary>
	public sealed class FtpListing : List<FtpEntry>
	{
		public FtpListing()
		{
		}

		/// <summary>
		///     Initializes a new listing from a raw directory listing.
		/// </summary>
		/// <param name="directoryListPlain">
		///     The plain directory listing (the directory list)
		///     consisting of Carriage return line feeds (Convert.ToChar(10) & Convert.ToChar(13)) as record
		///     delimiters.
		/// </param>
		/// <param name="directory">The directory where the directory listing was issued.</param>
		public FtpListing(string directoryListPlain, string directory)
		{
			// Removing LF and splitting on CR accepts both CRLF and bare-CR separators.
			string[] FtpFiles = directoryListPlain.Replace(Conversions.ToString(Convert.ToChar(10)), "").Split(Convert.ToChar(13));
			for (int i = 0; i < FtpFiles.Length; i++)
			{
				string singleFileRaw = FtpFiles[i];
				// Empty segments are skipped, and any line whose FtpEntry construction throws is
				// silently dropped, so the list holds only lines that parse.
				if (Operators.CompareString(singleFileRaw, string.Empty, false) != 0)
				{
					try
					{
						Add(new FtpEntry(singleFileRaw, directory));
					}
					catch (Exception ex)
					{
						ProjectData.SetProjectError(ex);
						ProjectData.ClearProjectError();
					}
				}
			}
		}

		/// <summary>
		///     Gets the MyDirectories.
		/// </summary>
		public FtpListing GetDirectories()
		{
			return GetFtpFiles(FtpEntry.EntryKind.Directory, string.Empty);
		}

		/// <summary>
		///     Gets the MyFiles.
		/// </summary>
		public FtpListing GetFiles(string filterextension)
		{
			return GetFtpFiles(FtpEntry.EntryKind.File, filterextension);
		}

		/// <summary>
		/// An empty filter keeps every entry of the requested kind. Otherwise the filter must equal
		/// the entry's Extension exactly, with case-sensitive comparison.
		/// </summary>
		private FtpListing GetFtpFiles(FtpEntry.EntryKind entryType, string filterextension)
		{
			var result = new FtpListing();
			foreach (var anEntry in this)
			{
				if (anEntry.Filetype == entryType)
				{
					if (Operators.CompareString(filterextension, string.Empty, false) == 0)
					{
						result.Add(anEntry);
					}
					else if (Operators.CompareString(filterextension, anEntry.Extension, false) == 0)
					{
						result.Add(anEntry);
					}
				}
			}

			return result;
		}

		/// <summary>
		///     Determines if a record exists in the Directory Listing by its filename (might not be full path).
		/// </summary>
		public bool ContainsName(string filename)
		{
			foreach (var anEntry in this)
			{
				if (Operators.CompareString(anEntry.Filename, filename, false) == 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Trailing slashes are trimmed and the path is cut at the last "/": "/a/b/" becomes
		/// "/a/b", the index is 2 and the result is "/a". "/a" (index 0) or a path without a slash
		/// (index -1) throws.
		/// </summary>
		public static string ParentPath(string DirPath)
		{
			string result;
			string fixedDirPath = DirPath.TrimEnd(new[] { '/' });
			int i = fixedDirPath.LastIndexOf('/');
			if (i > 0)
			{
				result = fixedDirPath.Substring(0, i);
			}
			else
			{
				throw new ApplicationException("Path is not deep enough to get parent dir");
			}

			return result;
		}
	}
}
