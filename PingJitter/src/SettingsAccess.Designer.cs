using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using PingJitter.My;

namespace PingJitter
{
	[StandardModule]
	[DebuggerNonUserCode]
	[HideModuleName]
	internal sealed class SettingsAccess
	{
		[HelpKeyword("My.Settings")]
		internal static MySettings AppSettings
		{
			get
			{
				return MySettings.Default;
			}
		}
	}
}
