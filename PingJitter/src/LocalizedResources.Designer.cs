using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace PingJitter
{
	[StandardModule]
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
	[DebuggerNonUserCode]
	[HideModuleName]
	internal sealed class LocalizedResources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal static ResourceManager GetResourceManager()
		{
			if (object.ReferenceEquals(resourceMan, null))
			{
				resourceMan = new ResourceManager(StringResolver.ResolveString(113762077), typeof(LocalizedResources).Assembly);
			}
			return resourceMan;
		}

		internal static CultureInfo GetCulture()
		{
			return resourceCulture;
		}

		internal static void SetCulture(CultureInfo value)
		{
			resourceCulture = value;
		}
	}
}
