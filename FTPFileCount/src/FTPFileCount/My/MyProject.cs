using Microsoft.VisualBasic.ApplicationServices;

namespace FTPFileCount.My
{
	/// <summary>
	/// The program's My.Application: gives the command-line arguments.
	/// </summary>
	internal static class MyProject
	{
		internal static ConsoleApplicationBase Application { get; } = new ConsoleApplicationBase();
	}
}
