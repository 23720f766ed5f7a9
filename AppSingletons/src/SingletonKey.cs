/*
 * Declares a sealed class whose static Instance field stays null until assigned.
 */
namespace App.Singletons
{
    internal sealed class SingletonKey
    {
        internal static SingletonKey Instance;
    }
}
