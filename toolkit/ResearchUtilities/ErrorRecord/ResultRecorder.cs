/*
 * Keeps run messages in two lists and logs each one through Serilog's static Log, successes at
 * Information and failures at Warning.
 */
using System.Collections.Generic;
using Serilog;

namespace ResearchUtilities.ErrorRecord
{
    /// <summary>Records the successes and failures of a model improvement run.</summary>
    public class ResultRecorder
    {
        public List<string> Successes { get; } = new List<string>();

        public List<string> Failures { get; } = new List<string>();

        public void Success(string message)
        {
            Log.Information(message);
            Successes.Add(message);
        }

        public void Failure(string message)
        {
            Log.Warning(message);
            Failures.Add(message);
        }

        public void MissingNamedRangeDependency(string[] missingNames)
        {
            // The names are comma-joined into one failure, so {"a","b"} gives "Missing named range
            // dependencies: a, b".
            Failure($"Missing named range dependencies: {string.Join(", ", missingNames)}");
        }
    }
}
