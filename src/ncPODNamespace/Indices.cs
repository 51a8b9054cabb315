/*
 * Yields the indices 0 to n-1 as boxed ints through a non-generic IEnumerable. Here n is a count,
 * or the Length of an array, Buffer or Axes, and zero or a negative count yields nothing.
 * Enumeration is lazy, so Length is read while iterating and a null argument throws on the first
 * MoveNext rather than at the call.
 */
namespace ncPODNamespace
{
    using System;
    using System.Collections;
    class Indices
    {
        internal static IEnumerable Of(int value)
        {
            for (int i = 0; i < value; ++i)
                yield return i;
        }

        internal static IEnumerable Of(object[] array)
        {
            for (int i = 0; i < array.Length; ++i)
                yield return i;
        }

        internal static IEnumerable Of(byte[] array)
        {
            for (int i = 0; i < array.Length; ++i)
                yield return i;
        }

        internal static IEnumerable Of(Buffer buffer)
        {
            for (int i = 0; i < buffer.Length; ++i)
                yield return i;
        }

        internal static IEnumerable Of(Axes axes)
        {
            for (int i = 0; i < axes.Length; ++i)
                yield return i;
        }
    }
}
