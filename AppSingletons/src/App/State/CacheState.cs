/*
 * Declares private static storage for a lock object, a timestamp, a counter and one cached value.
 */
using System;


using VCLib.Entities.Extensions;
using VCLib.Expressions;

namespace App.State
{
    public static class CacheState
    {
        private static object syncRoot;
        private static DateTime timestamp;
        private static long counter;
        private static object cachedValue;
    }
}
