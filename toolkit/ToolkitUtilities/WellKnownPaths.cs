/*
 * Centralises file locations under the per-user local application data folder, resolves the
 * Downloads folder through shell32, and lists the embedded resources that are laid out under the
 * WebView2 web root. Each path property recomputes its value on access and creates nothing on
 * disk. Each NewDataBridgeFilePath entry pairs a manifest resource name with its directory and
 * file path relative to wwwroot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;

namespace ToolkitUtilities
{
    [ExcludeFromCodeCoverage]
    public static class WellKnownPaths
    {
        
        public static string LanvoraAppDataPath => 
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lanvora");
        
        // Old standalone toolkit logging/database folder, used by tools prior to version 1.1.340. Left here so that we can reference in upgrade code that migrates the files
        public static string OldStandaloneLoggingFolderPath => Path.Combine(LanvoraAppDataPath, "ToolkitLogs");
        
        /// <summary>
        /// Like every folder path below, this is built from LanvoraAppDataPath, so changing that
        /// base moves all of them together.
        /// </summary>
        public static string AddInLoggingFolderPath => Path.Combine(LanvoraAppDataPath, "AddInToolkitLogs");
        
        public static string StandaloneLoggingFolderPath => Path.Combine(LanvoraAppDataPath, "StandaloneToolkitLogs");
        
        /// <summary>
        /// A file path, not a folder. Only the location is returned; the file is not created or
        /// opened here.
        /// </summary>
        public static string ToolkitStorageDbPath => Path.Combine(LanvoraAppDataPath, "LanvoraToolkitStorage.db");
        
        public static string WebView2DataFolderPath => Path.Combine(LanvoraAppDataPath, "ToolkitWebView");

        /// <summary>
        /// wwwroot nests inside the WebView2 data folder, so the relative paths in
        /// NewDataBridgeFilePath resolve under it.
        /// </summary>
        public static string WebView2WebRootFolder => Path.Combine(WebView2DataFolderPath, "wwwroot");
        
        /// <summary>
        /// Returns an HRESULT. On success the out pointer holds a shell-allocated UTF-16 string
        /// that the caller must free with FreeCoTaskMem.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto) ]
        private static extern int SHGetKnownFolderPath( [MarshalAs(UnmanagedType.LPStruct)] Guid id, int flags, IntPtr token, out IntPtr path );
        /// <summary>
        /// The known-folder id passed to SHGetKnownFolderPath.
        /// </summary>
        private static Guid folderDownloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        public static string WindowsDownloadsFolderPath()
        {
            OperatingSystem os = Environment.OSVersion;

            // The check runs before any native call, because SHGetKnownFolderPath is not available
            // on NT versions below major version 6.
            if (os.Platform != PlatformID.Win32NT || os.Version.Major < 6) {
                throw new NotSupportedException("Retrieving the Downloads folder is only supported on Windows Vista and newer");
            }
            IntPtr pPath = IntPtr.Zero;
            try
            {
                // Flags 0 and a zero token request the current user's folder with default
                // behaviour.
                SHGetKnownFolderPath(folderDownloads, 0, IntPtr.Zero, out pPath);
                // Copies the UTF-16 string into managed memory before the native buffer is freed.
                return Marshal.PtrToStringUni( pPath );
            }
            finally
            {
                // Runs even if the conversion throws. Freeing IntPtr.Zero does nothing, so a
                // failed lookup is handled too.
                Marshal.FreeCoTaskMem(pPath);
            }
        }
        
        // All document and resource files essential to WebView2 are stored in WebView2EnvironmentResource.resx
        // wwwroot is the directory containing all document and resource files.
        // The IRUC is a compiled React application and includes:
        // 1) An html main page (index.html)
        // 2) JavaScript library files (main.js and vendor.js)
        // 3) An assets folder (.png images, and the Inter.var font files)
        public static readonly List<WebView2EnvironmentFile> NewDataBridgeFilePath = new List<WebView2EnvironmentFile>()
        {
            new WebView2EnvironmentFile ()
            {
                // Resource names are the assembly namespace plus the folder path joined by dots.
                // Root files have an empty RelativeDirectoryFromRoot, and asset paths use
                // Path.DirectorySeparatorChar so they match the running platform.
                ResourceFilePath = "ToolkitUtilities.ReactApplication.main.js",
                RelativeDirectoryFromRoot = "",
                RelativeFilePathFromRoot = "main.js"
            },
            new WebView2EnvironmentFile ()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.vendor.js",
                RelativeDirectoryFromRoot = "",
                RelativeFilePathFromRoot = "vendor.js"
            },
            new WebView2EnvironmentFile ()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.index.html",
                RelativeDirectoryFromRoot = "",
                RelativeFilePathFromRoot = "index.html"
            },
            new WebView2EnvironmentFile ()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.error.png",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}error.png"
            },
            new WebView2EnvironmentFile() 
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.inter-latin-300-normal.woff",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}inter-latin-300-normal.woff"
            },
            new WebView2EnvironmentFile()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.inter-latin-300-normal.woff2",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}inter-latin-300-normal.woff2"
            },
            new WebView2EnvironmentFile()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.inter-latin-400-normal.woff",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}inter-latin-400-normal.woff"
            },
            new WebView2EnvironmentFile()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.inter-latin-400-normal.woff2",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}inter-latin-400-normal.woff2"
            },
            new WebView2EnvironmentFile()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.inter-latin-600-normal.woff",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}inter-latin-600-normal.woff"
            },
            new WebView2EnvironmentFile()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.inter-latin-600-normal.woff2",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}inter-latin-600-normal.woff2"
            },
            new WebView2EnvironmentFile()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.inter-latin-700-normal.woff",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}inter-latin-700-normal.woff"
            },
            new WebView2EnvironmentFile()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.inter-latin-700-normal.woff2",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}inter-latin-700-normal.woff2"
            },
            new WebView2EnvironmentFile()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.NoDataSource.png",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}NoDataSource.png"
            },
            new WebView2EnvironmentFile()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.StartPage.png",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}StartPage.png"
            },
            new WebView2EnvironmentFile()
            {
                ResourceFilePath = "ToolkitUtilities.ReactApplication.assets.DravovoLogo.png",
                RelativeDirectoryFromRoot = "assets",
                RelativeFilePathFromRoot = $"assets{Path.DirectorySeparatorChar}DravovoLogo.png"
            }
        };

        /// <summary>
        /// Describes one file to extract. RelativeFilePathFromRoot already includes
        /// RelativeDirectoryFromRoot, which is kept separately, for example to create the folder.
        /// </summary>
        public class WebView2EnvironmentFile
        {
            public string ResourceFilePath { get; set; }
            public string RelativeDirectoryFromRoot { get; set; }
            public string RelativeFilePathFromRoot { get; set; }
        }

    }
    }
