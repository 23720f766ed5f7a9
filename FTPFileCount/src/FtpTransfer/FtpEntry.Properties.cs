namespace FtpTransfer
{
	/// <summary>
	/// The entry's kind and values as the listing and the sensor read them.
	/// </summary>
	public sealed partial class FtpEntry
	{
		public enum EntryKind
		{
			File,
			Directory
		}

		public EntryKind Filetype => GetKind();

		public string FtpPath => GetFullPath();

		public string FullName => GetFullPath();

		public string Filename => GetPath();

		public string Extension => System.IO.Path.GetExtension(GetPath());

		public long FileSizeBytes => GetSize();

		public System.DateTime FileDateTime => GetModified();

		public string FileDateString => GetDateText();
	}
}
