// Working replacement for CLSS, a small library of collection extensions: the ones the plug-in calls.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace CLSS
{
    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue value)
        {
            if (!source.TryGetValue(key, out var existing))
                source[key] = existing = value;
            return existing;
        }

        /// <summary>
        /// Adds delta to the value at key, starting from zero for a new key, and returns the new value.
        /// </summary>
        public static TValue AddToValueAtKey<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue delta)
            where TValue : INumber<TValue> =>
            source[key] = source.GetOrAdd(key, TValue.Zero) + delta;
    }
}
