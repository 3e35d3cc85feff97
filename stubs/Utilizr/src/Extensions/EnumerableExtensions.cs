// Stand-in for Utilizr.Extensions (the maker's collection helpers).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilizr.Extensions
{
    public static class EnumerableExtensions
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// One element picked at random; default for an empty sequence.
        /// </summary>
        public static T Random<T>(this IEnumerable<T> source)
        {
            var items = source.ToList();
            if (items.Count == 0)
                return default;
            lock (_random)
                return items[_random.Next(items.Count)];
        }
    }
}
