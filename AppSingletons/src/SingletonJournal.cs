/*
 * Declares a sealed class with static Instance and SecondaryInstance fields, both null until
 * assigned.
 */
namespace App.Singletons
{
    internal sealed class SingletonJournal
    {
        internal static SingletonJournal Instance;
        internal static SingletonJournal SecondaryInstance;
    }
}
