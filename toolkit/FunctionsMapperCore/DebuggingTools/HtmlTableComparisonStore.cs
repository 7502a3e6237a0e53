/*
 * Collects table comparisons in a process-wide set and writes them out as HTML pages on demand.
 * AddComparison stores nothing unless SaveTableComparisons has been set to true. OutputHtml copies
 * the set into chunks of 20 while holding the lock, then writes one page per chunk into a
 * HtmlTableComparisonOutput folder on the desktop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace FunctionsMapperCore.DebuggingTools
{
    public class HtmlTableComparisonStore
    {
        /// <summary>
        /// Shared by all callers, with access locked on the set itself. Comparisons that are equal
        /// under HtmlTableComparison.Equals are stored once.
        /// </summary>
        private static HashSet<HtmlTableComparison> HtmlTableComparisons = new HashSet<HtmlTableComparison>();

        public static bool SaveTableComparisons = false;

        public static void AddComparison(HtmlTableComparison comparison)
        {
            if (!SaveTableComparisons)
            {
                return;
            }
            lock (HtmlTableComparisons)
            {
                HtmlTableComparisons.Add(comparison);
            }
        }

        public static void OutputHtml()
        {
            lock (HtmlTableComparisons)
            {
                if (!HtmlTableComparisons.Any())
                {
                    return;
                }
            }

            // Separate list into several chunks to avoid Out of Memory exceptions when writing out to file
            var tableComparisons = new List<List<HtmlTableComparison>>();
            lock (HtmlTableComparisons)
            {
                // ChunkList copies items into new lists, so the writing below works on that copy
                // outside the lock.
                tableComparisons.AddRange(ChunkList(HtmlTableComparisons, 20));
            }

            string filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "HtmlTableComparisonOutput");

            // Write HTML to Html files
            int fileNumber = 0;
            // Earlier .html output is deleted first so that higher-numbered pages from a larger
            // run don't linger. Other files in the folder are kept.
            if (Directory.Exists(filepath))
            {
                foreach (string file in Directory.GetFiles(filepath))
                {
                    if (file.EndsWith(".html"))
                    {
                        File.Delete(file);
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(filepath);
            }

            foreach (var tableComparisonsInFile in tableComparisons)
            {
                StringBuilder html = new StringBuilder();
                html.Append("<!DOCTYPE html><html><style>table, td, tr {border: 1px solid;}table { border:radius: 3px;} tr{padding:0.3em;}</style><body>");
                foreach (var tableComparison in tableComparisonsInFile)
                {
                    html.Append(tableComparison.GetHtmlOutput());
                }
                html.Append("</body></html>");
                File.WriteAllText($"{filepath}{Path.DirectorySeparatorChar}index{fileNumber}.html", html.ToString());
                fileNumber++;
            }
        }

        private static List<List<HtmlTableComparison>> ChunkList(HashSet<HtmlTableComparison> sourceList, int chunkSize)
        {
            var output = new List<List<HtmlTableComparison>>();
            // With 45 comparisons and a chunk size of 20, i takes the values 0, 20 and 40, giving
            // chunks of 20, 20 and 5 that are written as index0.html to index2.html.
            for (int i = 0; i < sourceList.Count; i += chunkSize)
            {
                var item = sourceList.Skip(i).Take(chunkSize).ToList();
                output.Add(item);
            }
            return output;
        }
    }
}
