/*
 * Holds the tables generated for one source file together with its identifying data: file name,
 * Csin, filing period, optional metadata, generation time and version. The constructor starts with
 * an empty table list for callers to fill, and stores the generator as its enum description text
 * rather than as the enum value.
 */
using ResearchUtilities.MiscUtilities;
using System;
using System.Collections.Generic;

namespace SourceFileManagement.TableGenerator.Constructs
{
    public class TableGeneratorResult
    {
        public string FileName { get; set; }
        public string Csin { get; set; }
        public string FilingPeriod { get; set; }

        public FilingMetadata FilingMetadata { get; set; }

        public IList<TableBlock> Tables { get; set; }

        public DateTime GeneratedTime { get; set; }

        public string TableGenerator { get; init; }

        public int? Version { get; set; }

        public TableGeneratorResult(string fileName,
            string csin,
            string filingPeriod,
            DateTime generatedTime,
            TableGenerator tableGenerator,
            int? version = null,
            FilingMetadata metadata = null)
        {
            this.FileName = fileName;
            this.Csin = csin;
            this.FilingPeriod = filingPeriod;
            this.Tables = new List<TableBlock>();
            this.GeneratedTime = generatedTime;
            this.TableGenerator = tableGenerator.GetEnumDescription();
            this.Version = version;
            this.FilingMetadata = metadata;
        }
    }
}
