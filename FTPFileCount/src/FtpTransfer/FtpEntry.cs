/*
 * Turns one line of an FTP directory listing into an entry. The constructor has MatchLine tidy the
 * line and try each listing pattern in turn. The named groups of the first match give the path,
 * size, attributes, directory flag and date, which are stored once. The getters and the properties
 * of the other partial part only read these fields.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace FtpTransfer
{
	public sealed partial class FtpEntry
	{
		private string path;

		private string baseUrl;

		private FtpEntry.EntryKind kind;

		private long size;

		private DateTime modified;

		private string dateText;

		private string attributes;

		/// <summary>
		/// The patterns are tried in array order and the first success wins, so an earlier, looser
		/// pattern hides the later ones.
		/// </summary>
		private static readonly string[] patterns = new string[]
		{
			StringDecryptor.LookupString(1549986840),
			StringDecryptor.LookupString(1549986987),
			StringDecryptor.LookupString(1549987120),
			StringDecryptor.LookupString(1549987263),
			StringDecryptor.LookupString(1549987394),
			StringDecryptor.LookupString(1549987539),
			StringDecryptor.LookupString(1549987717)
		};

		public FtpEntry(string line, string baseUrl)
		{
			Match match = this.MatchLine(line);
			if (match == null)
			{
				// The raw line is appended to the message so the unparsed listing line can be
				// seen.
				throw new ApplicationException(StringDecryptor.LookupString(1549987836) + line);
			}
			this.path = match.Groups[StringDecryptor.LookupString(1549985809)].Value;
			this.baseUrl = baseUrl;
			this.size = Conversions.ToLong(match.Groups[StringDecryptor.LookupString(1549985828)].Value);
			this.attributes = match.Groups[StringDecryptor.LookupString(1549985835)].Value;
			string dirFlag = match.Groups[StringDecryptor.LookupString(1549985848)].Value;
			// The comparisons are case-sensitive. A non-empty flag that differs from the second
			// marker string makes a directory; an empty flag or that marker makes a file.
			if (!Operators.CompareString(dirFlag, string.Empty, false).Equals(0) & !Operators.CompareString(dirFlag, StringDecryptor.LookupString(1549985870), false).Equals(0))
			{
				this.kind = FtpEntry.EntryKind.Directory;
			}
			else
			{
				this.kind = FtpEntry.EntryKind.File;
			}
			// The raw date text is kept even when parsing below fails.
			this.dateText = match.Groups[StringDecryptor.LookupString(1549985878)].Value;
			try
			{
				this.modified = DateTime.Parse(match.Groups[StringDecryptor.LookupString(1549985878)].Value);
			}
			catch (Exception exception)
			{
				ProjectData.SetProjectError(exception);
				// An unparseable date leaves DateTime.MinValue, which callers can test for.
				this.modified = DateTime.MinValue;
				ProjectData.ClearProjectError();
			}
		}

		public string GetFullPath()
		{
			return this.GetBaseUrl() + this.GetPath();
		}

		public string GetPath()
		{
			return this.path;
		}

		public string GetBaseUrl()
		{
			return this.baseUrl;
		}

		public FtpEntry.EntryKind GetKind()
		{
			return this.kind;
		}

		public long GetSize()
		{
			return this.size;
		}

		public DateTime GetModified()
		{
			return this.modified;
		}

		public string GetDateText()
		{
			return this.dateText;
		}

		public string GetAttributes()
		{
			return this.attributes;
		}

		public string GetFileName()
		{
			string result;
			int index = this.GetPath().LastIndexOf(StringDecryptor.LookupString(1549985028));
			// Separator at index 3 of a 6-character path gives the last 2 characters; a trailing
			// separator gives empty; a path without a separator is the name itself.
			if (index < checked(this.GetPath().Length - 1))
			{
				result = this.GetPath().Substring(checked(index + 1));
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}

		public string GetParentPath()
		{
			string result;
			int index = this.GetPath().LastIndexOf(StringDecryptor.LookupString(1549985028));
			// A separator at index 0, or none, returns the whole path. "x/y" gives "x", but "/a"
			// gives "/a".
			if (index > 0)
			{
				result = this.GetPath().Substring(0, index);
			}
			else
			{
				result = this.GetPath();
			}
			return result;
		}

		private Match MatchLine(string line)
		{
			// The search starts at index 1, so a separator in the first character is skipped. A
			// line without one gives -1, and Substring then throws.
			int separatorIndex = line.IndexOf(StringDecryptor.LookupString(1549985894), 1);
			string head = line.Substring(0, separatorIndex);
			// Only the part after the separator has the two marker strings removed; the head is
			// kept as it is.
			string tail = line.Substring(checked(separatorIndex + 1)).Replace(StringDecryptor.LookupString(1549985870), string.Empty).Replace(StringDecryptor.LookupString(1549985902), string.Empty);
			line = head + StringDecryptor.LookupString(1549985894) + tail;
			checked
			{
				int last = FtpEntry.patterns.Length - 1;
				for (int i = 0; i <= last; i++)
				{
					Regex regex = new Regex(FtpEntry.patterns[i]);
					Match candidate = regex.Match(line);
					if (candidate.Success)
					{
						return candidate;
					}
				}
			}
			return null;
		}
	}
}
