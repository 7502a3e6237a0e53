/*
 * Returns the Updater assembly's version, read from its assembly name on each call.
 */
using System;

namespace Updater
{
    public static class UpdaterVersionHelper
    {
        public static Version Version
        {
            get { return typeof(UpdaterVersionHelper).Assembly.GetName().Version; }
        }
    }
}
