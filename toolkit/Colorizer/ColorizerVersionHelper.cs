/*
 * Reads the colorizer assembly's version, which ColorizerMain writes to AA.ColorizerVersion.
 */
using System;
using System.Reflection;

namespace Colorizer
{
    public static class ColorizerVersionHelper
    {
        public static Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }
    }
}
