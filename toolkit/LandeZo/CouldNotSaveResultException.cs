/*
 * Signals a failed save of a result, keeping the target path on FilePath and the underlying
 * exception as the inner exception.
 */
using System;

namespace LandeZo
{
    public class CouldNotSaveResultException : Exception
    {
        public string FilePath { get; }

        public CouldNotSaveResultException(Exception innerException, string filePath)
            : base("Could not save result to " + filePath, innerException)
        {
            FilePath = filePath;
        }
    }
}
