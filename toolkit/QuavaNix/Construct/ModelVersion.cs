/*
 * Parses a model version written as a period, a dot and a revision number into a Period and an
 * int. It orders versions by period first and by revision second. A parse failure in either half
 * is rewrapped as IllegalModelVersionException, with the original as the inner exception.
 */
using System;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Exceptions;

namespace QuavaNix.Construct
{
    public class ModelVersion : IComparable
    {
        private const char Delimiter = '.';

        public Period Period { get; private set; }
        public int Revision { get; private set; }

        public ModelVersion (string modelVerison)
        {
            Load(modelVerison);
        }

        public override string ToString() => $"{Period}{Delimiter}{Revision}";

        private void Load(string modelVerison)
        {
            string[] array = modelVerison.Split(new char[] { Delimiter });
            // Exactly one dot is allowed, so the period text itself cannot contain a dot; "a.b.c"
            // and text with no dot both fail here.
            if (array.Length != 2)
            {
                throw new IllegalModelVersionException(modelVerison + " is not a valid model version");
            }
            Period = LoadPeriod(array[0]);
            Revision = LoadVersion(array[1]);
        }

        private Period LoadPeriod(string period)
        {
            try
            {
                return new Period(period);
            }
            catch (InvalidPeriodException inner)
            {
                throw new IllegalModelVersionException("Could not load the Period from " + period, inner);
            }
        }

        private int LoadVersion(string versionNumberString)
        {
            try
            {
                // An empty revision after the dot fails with FormatException, and a value beyond
                // int range fails with OverflowException; both are rewrapped.
                return Convert.ToInt32(versionNumberString);
            }
            catch (Exception inner) when (inner is FormatException || inner is OverflowException)
            {
                throw new IllegalModelVersionException("Could not load the model version revision number from " + versionNumberString, inner);
            }
        }

        /// <summary>
        /// Accepts a ModelVersion or a version string; the string is parsed and may throw
        /// IllegalModelVersionException. Null or any other type throws ArgumentException.
        /// </summary>
        public int CompareTo (object obj)
        {
            ModelVersion modelVersion;
            if (obj is ModelVersion modelVerison)
            {
                modelVersion = modelVerison;
            }
            else
            {
                if (!(obj is string revisionString))
                {
                    throw new ArgumentException("obj is not a valid ModelVersion or ModelVersion string");
                }
                modelVersion = new ModelVersion(revisionString);
            }
            int num = Period.CompareTo(modelVersion.Period);
            if (num == 0)
            {
                // Revisions compare as numbers, so with equal periods revision 2 sorts before
                // revision 10.
                if (Revision > modelVersion.Revision)
                {
                    return 1;
                }
                if (Revision < modelVersion.Revision)
                {
                    return -1;
                }
                return 0;
            }
            return num;
        }
    }
}
