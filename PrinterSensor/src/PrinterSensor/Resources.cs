/*
 * Holds a ResourceManager for this assembly, created lazily from a base name taken from
 * StringTable, together with a culture that callers can set and read.
 */
using System.Globalization;
using System.Resources;

namespace PrinterSensor
{
    [global::Microsoft.VisualBasic.CompilerServices.StandardModuleAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::Microsoft.VisualBasic.HideModuleName()]
    internal sealed class Resources
    {
        /// <summary>
        /// Created on the first GetResourceManager call and reused afterwards.
        /// </summary>
        private static System.Resources.ResourceManager resourceMan;
        /// <summary>
        /// Null until SetResourceCulture is called.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager GetResourceManager()
        {
            if (object.ReferenceEquals(resourceMan, null))
                resourceMan = new global::System.Resources.ResourceManager(StringTable.ci(364654479), typeof(Resources).Assembly);
            return resourceMan;
        }

        internal static global::System.Globalization.CultureInfo GetResourceCulture()
        {
            return resourceCulture;
        }

        internal static void SetResourceCulture(System.Globalization.CultureInfo culture)
        {
            resourceCulture = culture;
        }
    }
}
