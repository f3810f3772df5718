/*
 * Flattens a tree depth-first in pre-order, yielding each node before everything descendBy reaches
 * from it, with one nested iterator per level. descendBy must return a non-null sequence, and a
 * cycle never ends. The second overload passes level plus one down at each step and yields the
 * same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MIVOTO.Core.Extensions
{
    public static class LinqExtensions
    {
        public static IEnumerable<T> Descendants<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> descendBy)
        {
            foreach (var value in source)
            {
                yield return value;
                foreach (var child in descendBy(value).Descendants(descendBy))
                    yield return child;
            }
        }
        public static IEnumerable<T> Descendants<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> descendBy, Func<T, int> levelItem, int level)
        {
            foreach (var value in source)
            {
                yield return value;
                foreach (var child in descendBy(value).Descendants(descendBy, levelItem, level + 1))
                    yield return child;
            }
        }
    }
}
