using System.Windows;

namespace Voyance.Common.Utils
{
    public static class FreezableExtensions
    {
        /// <summary>The object itself when frozen, else a frozen copy of its current value; null stays null.</summary>
        public static Freezable ToFrozen(this Freezable freezable)
        {
            return freezable?.GetCurrentValueAsFrozen();
        }
    }
}
