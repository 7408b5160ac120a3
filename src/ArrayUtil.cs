using System;

namespace PriraTor.Connectors.Sdk.Common
{
    /// <summary>
    /// Array helpers shared by the connectors.
    /// </summary>
    public static class ArrayUtil
    {
        /// <summary>
        /// Position of the first element equal to value, or -1 when no element is.
        /// </summary>
        public static int IndexOf<T>(T[] array, T value)
        {
            return Array.IndexOf(array, value);
        }

        public static int Length(Array array)
        {
            return array.Length;
        }
    }
}
