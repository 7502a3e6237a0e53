using System.Collections.Generic;

namespace ResearchUtilities.MiscUtilities
{
    public class ArrayManipulator
    {
        /// <summary>
        /// converts a list of arrays into a 2D array if they are all the same dimensions
        /// </summary>
        public static T[,]? CreateRectangularArray<T>(IList<T[]> arraysToConvert)
        {
            if (arraysToConvert == null)
            {
                return null;
            }

            if (arraysToConvert.Count == 0)
            {
                return new T[0, 0];
            }
            
            // throws an exception if there differences in the size of the arrays within the IList
            var arrayLength = arraysToConvert[0].Length;
            var secondD = arraysToConvert.Count;

            // Rows come from the list count and columns from the first array, so 3 arrays of
            // length 4 give a [3,4] array.
            T[,] retArr = new T[secondD, arrayLength];

            for (var i = 0; i < secondD; i++)
            {
                // Lengths are checked row by row during the copy, so a mismatch throws partway
                // through and no array is returned.
                if (arraysToConvert[i].Length != arrayLength)
                {
                    throw new System.ArgumentException("All arrays must be the same length");
                }

                for (var j = 0; j < arrayLength; j++)
                {
                    retArr[i, j] = arraysToConvert[i][j];
                }
            }

            return retArr;
        }
    }
}
