/*
 * Reads the version number of the assembly that defines this class.
 */
using System;

namespace RalmeVel
{
    public static class AddInVersionHelper
    {
        public static Version Version
        {
            get { return typeof(AddInVersionHelper).Assembly.GetName().Version; }
        }
    }
}
