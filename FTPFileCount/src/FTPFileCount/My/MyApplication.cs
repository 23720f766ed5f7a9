using Microsoft.VisualBasic.ApplicationServices;

/// <summary>
/// The program's My.Application: gives the command-line arguments.
/// </summary>
internal static class AppContext
{
	internal static ConsoleApplicationBase Application { get; } = new ConsoleApplicationBase();
}
