/*
 * Reads an element of an object array as a string, giving null instead of an exception.
 */
using System;
using System.Linq;

namespace ResearchUtilities.MiscUtilities.ExtensionMethods
{
    public static class ArrayExtensions
    {
        public static string TryGetString(this object[] array, int index)
        {
            // An index past the end returns null here; a negative index or a non-string element
            // makes ElementAt or the cast throw, which the catch turns into null.
            if (index > array.Length - 1)
            {
                return null;
            }
            try
            {
                return (string)array.ElementAt(index);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
