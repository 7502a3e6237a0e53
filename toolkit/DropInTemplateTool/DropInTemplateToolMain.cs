/*
 * Lists drop-in templates fetched through the injected fetcher, decides which of their worksheets
 * suit a workbook's period layout and period order, and copies those worksheets into the workbook.
 * LoadDropInTemplateMetadatas must run first to fill DropInTemplateMetadatas.
 * GetRibbonButtonProperties then sets each worksheet's AddToWorkbook flag, and the insert methods
 * read those flags to pick which sheets to copy. Insertion downloads the template to a temp file
 * and opens it. It then copies sheets one at a time or in a single batch near the "Model" sheet,
 * adds a numeric suffix to clashing names, reports each added sheet to Segment, and may strip
 * external workbook references from copied formulas.
 */
using QuavaNix;
using QuavaNix.Construct;
using DropInTemplateTool.DropInTemplateFetcher;
using MdsRequests.Auth.App;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ToolkitUtilities;
using ToolkitUtilities.Segment;
using XlInterface;

namespace DropInTemplateTool
{
   public class DropInTemplateToolMain
   {
      #region Fields and properties
      private readonly IDropInTemplateFetcher dropInTemplateFetcher;
      private readonly ILogger logger;

      private readonly UserProfile userProfile;
      /// <summary>
      /// Starts empty, so GetRibbonButtonProperties yields no buttons until
      /// LoadDropInTemplateMetadatas replaces it with the processed, name-sorted list.
      /// </summary>
      public List<DropInTemplateMetadata> DropInTemplateMetadatas { get; private set; } = new List<DropInTemplateMetadata>();

      /// <summary>
      /// When true, a non-custom template with a sheet name containing customLookupString is
      /// offered as one single-worksheet entry per compatible sheet, not as one entry for the whole
      /// template.
      /// </summary>
      private bool addCustomMetadata;

      /// <summary>
      /// Searched for with string.Contains, which is ordinal and case-sensitive.
      /// </summary>
      private readonly string customLookupString = "GAAP";
      /// <summary>
      /// Sheets with these names are skipped only when a custom template without worksheet metadata
      /// is inserted whole.
      /// </summary>
      private List<string> excludeSheetNames = new List<string> { "Instructions" };
      #endregion

      #region Constructor
      public DropInTemplateToolMain(IDropInTemplateFetcher dropInTemplateFetcher, ILogger logger, UserProfile userProfile, bool addCustomMetadata = true)
      {
         this.dropInTemplateFetcher = dropInTemplateFetcher;
         this.logger = logger;
         this.userProfile = userProfile;
         this.addCustomMetadata = addCustomMetadata;
      }
      #endregion

      #region Insert drop-in template
      /// <summary>
      /// Never throws to the caller: any exception is logged and returned inside a failed result.
      /// insertAllAtOnce selects the batch copy path. It also turns off external-reference cleanup
      /// unless the template is a single worksheet or exactly one sheet ends up inserted.
      /// </summary>
      public async Task<DropInTemplateInsertionResult> InsertDropInTemplate(IWorkbook interopWorkbook, DropInTemplateMetadata dropInTemplateMetadata, bool insertAllAtOnce = false)
      {
         var interopApplication = interopWorkbook.Application;
         try
         {
            var templateWorkbook = await LoadDropInTemplateWorkbookAsync(dropInTemplateMetadata, interopApplication);
            var insertedSheetNames = new List<string>();
            // The finally block sets interopApplication.Interactive back to true on every path,
            // including failures.
            templateWorkbook.Application.Interactive = false;
            // The copy steps below run between this call and ChangeToCustomWorksheetNames, so
            // existing sheets such as "Model" are looked up under their original names.
            WorksheetNameMapper.ChangeToOriginalWorksheetNames(interopWorkbook);
            var lanvoraWorkbook = new LanvoraWorkbook(interopWorkbook);
            // A single dictionary is reused for every inserted sheet; the two empty entries are
            // overwritten before each Track call.
            var segmentProperties = new Dictionary<string, object>()
            {
               {"DropInSheetReportingFrequency", lanvoraWorkbook.Model.ColumnManager.PeriodLayout.ToString()},
               {"DropInSheetPeriodOrder", lanvoraWorkbook.PeriodOrderType()},
               {"CSIN", lanvoraWorkbook.Meta.Csin},
               {"DropInSheetName", ""},
               {"DropInSheetCombinedInfo", ""}
            };

            // Example: a batch insert of three compatible sheets leaves this false, so no cleanup
            // runs. The same batch with only one sheet inserted turns it true in the check after
            // insertion.
            var updateExternalReferences = !insertAllAtOnce;

            if (dropInTemplateMetadata.IsSingleWorksheet)
            {
               // Single-worksheet entries are built in GetRibbonButtonProperties with Name set to
               // the sheet name, so the template's Name is also the sheet to copy.
               var templateWorksheet = templateWorkbook.GetWorksheet(dropInTemplateMetadata.Name);
               InsertDropInTemplateWorksheet(templateWorksheet, interopWorkbook, insertedSheetNames, segmentProperties);
               updateExternalReferences = true;
            }
            else if (dropInTemplateMetadata.IsCustom)
               InsertCustomDropInTemplateWorksheets(dropInTemplateMetadata, templateWorkbook, interopWorkbook, insertedSheetNames, segmentProperties, insertAllAtOnce);
            else
               InsertLanvoraDropInTemplateWorksheet(dropInTemplateMetadata, templateWorkbook, interopWorkbook, insertedSheetNames, segmentProperties, insertAllAtOnce);

            // insertedSheetNames now holds the final, possibly suffixed, names of the copied
            // sheets, which UpdateExternalReferences looks up.
            updateExternalReferences = updateExternalReferences || insertedSheetNames.Count == 1;
            WorksheetNameMapper.ChangeToCustomWorksheetNames(interopWorkbook);
            if (updateExternalReferences)
            {
               this.UpdateExternalReferences(interopWorkbook, insertedSheetNames);
            }

            templateWorkbook.Application.Interactive = true;
            // False closes the downloaded template without saving the renames that
            // HandleDuplicateWorksheetName made to its sheets.
            templateWorkbook.Close(false);

            return new DropInTemplateInsertionResult(true);
         }
         catch (Exception ex)
         {
            logger.Error(ex, $"Exception thrown from the drop-in template inserter.");
            interopApplication.Interactive = true;
            return new DropInTemplateInsertionResult(false, ex);
         }
         finally
         {
            interopApplication.Interactive = true;
         }
      }

      /// <summary>
      /// Replaces the whole list instead of merging, so templates from an earlier load do not
      /// linger.
      /// </summary>
      public async Task LoadDropInTemplateMetadatas()
      {
         logger.Information("Started fetching drop-in template metadatas from WP...");
         DropInTemplateMetadatas = ProcessDropInTemplateMetadatas(await dropInTemplateFetcher.GetDropInTemplateMetadatasAsync());
         logger.Information("Fetched drop-in template metadatas from WP successfully.");
      }

      /// <summary>
      /// Writes the downloaded bytes to a temp file and opens it in the given application. If
      /// writing or opening fails, it rewrites the same bytes and tries to open once more. A second
      /// failure is logged and rethrown.
      /// </summary>
      public virtual async Task<IWorkbook> LoadDropInTemplateWorkbookAsync(DropInTemplateMetadata dropInTemplateMetadata, IApplication application)
      {
         logger.Information($"Started downloading \"{dropInTemplateMetadata.Name}\" drop-in template workbook from WP...");
         var response = await dropInTemplateFetcher.GetDropInTemplateResponseAsync(dropInTemplateMetadata.DownloadUrl);
         using (var fileManager = new FileManagement.TempFileManager())
         {
            // The file is named after the template's Name with an .xlsx extension, whatever
            // FileType says.
            var tempFileName = Path.Combine(fileManager.InstanceTempDir, $"{dropInTemplateMetadata.Name}.xlsx");
            try
            {
               File.WriteAllBytes(tempFileName, response.RawBytes);
               logger.Information($"Downloaded \"{dropInTemplateMetadata.Name}\" drop-in template workbook successfully to {tempFileName}");
               return application.OpenWorkbook(tempFileName);
            }
            catch (Exception e)
            {
               // retry once
               logger.Warning(e, "Error during opening file: " + e.Message);
               logger.Information("Going to retry to save and open the file from " + tempFileName);
               try
               {
                  File.WriteAllBytes(tempFileName, response.RawBytes);
                  logger.Information($"Saved \"{dropInTemplateMetadata.Name}\" drop-in template workbook successfully to {tempFileName}");
                  return application.OpenWorkbook(tempFileName);
               }
               catch (Exception e2)
               {
                  logger.Error(e2, "Second try failed: " + e2.Message);
                  // Rethrows the second exception; the first is only logged as a warning.
                  throw;
               }
            }
         }
      }

      /// <summary>
      /// Handles non-custom multi-sheet templates and copies only sheets whose AddToWorkbook flag
      /// GetRibbonButtonProperties set. In batch mode it copies every flagged sheet; otherwise it
      /// copies only the first flagged sheet and throws if none is flagged.
      /// </summary>
      public void InsertLanvoraDropInTemplateWorksheet(DropInTemplateMetadata dropInTemplateMetadata, 
         IWorkbook templateWorkbook, IWorkbook activeWorkbook, List<string> insertedSheetNames,
         Dictionary<string, object> properties, bool insertAllAtOnce)
      {
         if (insertAllAtOnce)
         {
            try
            {
               insertedSheetNames.AddRange(dropInTemplateMetadata.WorksheetMetadata.Where(sheet => sheet.AddToWorkbook).Select(sheet => sheet.SheetName).ToList());
               // This is the same list as insertedSheetNames, not a copy. Renames made by
               // InsertDropInTemplateWorksheets therefore land in the caller's list used later for
               // reference cleanup.
               var worksheetNames = insertedSheetNames;
               InsertDropInTemplateWorksheets(worksheetNames, activeWorkbook, templateWorkbook, properties);
            }
            catch (Exception ex)
            {
               logger.Warning(ex, "An error occurred while inserting the Lanvora drop-in template " + templateWorkbook.Name + ".");
               throw new DropInTemplateToolException("An error occurred while inserting the Lanvora drop-in template " + templateWorkbook.Name + ".", ex);
            }
         }
         else
         {
            // Metadata order decides which compatible sheet is chosen when several are flagged.
            var sheetMetadata = dropInTemplateMetadata.WorksheetMetadata.FirstOrDefault(sheet => sheet.AddToWorkbook);
            if (sheetMetadata is null)
               throw new DropInTemplateToolException("No compatible drop-in template worksheet was found from " + templateWorkbook.Name + ".");
            var templateWorksheet = templateWorkbook.GetWorksheet(sheetMetadata.SheetName);
            InsertDropInTemplateWorksheet(templateWorksheet, activeWorkbook, insertedSheetNames, properties);
         }
      }

      /// <summary>
      /// With no worksheet metadata, copies every template sheet except those in excludeSheetNames.
      /// Otherwise it copies only sheets flagged AddToWorkbook. Each case runs in batch or one
      /// sheet at a time, and any failure is wrapped in a DropInTemplateToolException.
      /// </summary>
      public void InsertCustomDropInTemplateWorksheets(DropInTemplateMetadata dropInTemplateMetadata, IWorkbook templateWorkbook, 
         IWorkbook activeWorkbook, List<string> insertedSheetNames, Dictionary<string, object> properties, bool insertAllAtOnce)
      {
         try
         {
            if (dropInTemplateMetadata.WorksheetMetadata.Count == 0)
            {
               if (insertAllAtOnce)
               {
                  insertedSheetNames.AddRange(templateWorkbook.GetWorksheets().Where(sheet => !excludeSheetNames.Contains(sheet.Name)).Select(sheet => sheet.Name).ToList());
                  // Aliases insertedSheetNames so that suffixed names are written back to the
                  // caller's list.
                  var worksheetNames = insertedSheetNames;
                  InsertDropInTemplateWorksheets(worksheetNames, activeWorkbook, templateWorkbook, properties);
               }
               else
               {
                  // Each sheet is anchored to the previously inserted one, so the template's sheet
                  // order is followed.
                  foreach (var templateWorksheet in templateWorkbook.GetWorksheets().Where(sheet => !excludeSheetNames.Contains(sheet.Name)))
                     InsertDropInTemplateWorksheet(templateWorksheet, activeWorkbook, insertedSheetNames, properties);
               }
            }
            else
            {
               if (insertAllAtOnce)
               {
                  insertedSheetNames.AddRange(dropInTemplateMetadata.WorksheetMetadata.Where(sheet => sheet.AddToWorkbook).Select(sheet => sheet.SheetName).ToList());
                  var worksheetNames = insertedSheetNames;
                  InsertDropInTemplateWorksheets(worksheetNames, activeWorkbook, templateWorkbook, properties);
               }
               else
               {
                  foreach (var sheetMetadata in dropInTemplateMetadata.WorksheetMetadata.Where(sheet => sheet.AddToWorkbook))
                  {
                     var templateWorksheet = templateWorkbook.GetWorksheet(sheetMetadata.SheetName);
                     InsertDropInTemplateWorksheet(templateWorksheet, activeWorkbook, insertedSheetNames, properties);
                  }
               }
            }
         }
         catch (Exception ex)
         {
            throw new DropInTemplateToolException("An error occurred while inserting the custom drop-in template " + templateWorkbook.Name + ".", ex);
         }
      }

      /// <summary>
      /// Copies one template sheet into the active workbook. The first sheet is anchored to "Model"
      /// and each later one to the last sheet inserted. The sheet's name is recorded, and one
      /// Segment event is sent for it.
      /// </summary>
      public void InsertDropInTemplateWorksheet(IWorksheet templateWorksheet, IWorkbook activeWorkbook, 
         List<string> insertedSheetNames, Dictionary<string, object> properties)
      {
         // Renaming happens on the template sheet before copying, so the copy arrives with a name
         // that is free in the active workbook.
         HandleDuplicateWorksheetName(activeWorkbook, templateWorksheet);

         logger.Information($"Explicitly added drop-in template worksheet: \"{templateWorksheet.Name}\"");

         // Copy the worksheet to the active workbook and rename it to preserve the name even if there are duplicate worksheet names
         var beforeWorksheetName = insertedSheetNames.Count == 0 ? "Model" : insertedSheetNames[insertedSheetNames.Count - 1];
         templateWorksheet.Copy(null, activeWorkbook.GetWorksheet(beforeWorksheetName));
         // Records the name after any rename; the next single insert anchors to it, and
         // UpdateExternalReferences looks it up.
         insertedSheetNames.Add(templateWorksheet.Name);
                  
         logger.Information($"\"{templateWorksheet.Name}\" drop-in template worksheet was added successfully.");

         properties["DropInSheetName"] = templateWorksheet.Name;
         // Combined info is name, period order and reporting frequency joined by single spaces,
         // from the values captured at the start of InsertDropInTemplate.
         properties["DropInSheetCombinedInfo"] = templateWorksheet.Name + " " + properties["DropInSheetPeriodOrder"] + " " + properties["DropInSheetReportingFrequency"];
         ToolkitSegmentWrapper.Track(userProfile, "Drop-in Template Added", properties);
      }

      /// <summary>
      /// Renames every clashing template sheet first and writes the new names back into the passed
      /// list in place. It then copies all sheets in one CopySheets call anchored to "Model" and
      /// sends one Segment event per sheet. A name missing from the template fails at the first
      /// loop.
      /// </summary>
      public void InsertDropInTemplateWorksheets(IList<string> templateWorksheetNames, IWorkbook activeWorkbook, IWorkbook templateWorkbook,
         Dictionary<string, object> properties)
      {
         for (var i = 0; i < templateWorksheetNames.Count; i++)
         {
            var templateWorksheet = templateWorkbook.GetWorksheet(templateWorksheetNames[i]);
            HandleDuplicateWorksheetName(activeWorkbook, templateWorksheet);
            // Writing back here keeps the list aligned with the names the sheets have once copied.
            templateWorksheetNames[i] = templateWorksheet.Name;
         }

         logger.Information($"Insering all sheets at once");
         // Copy the worksheets to the active workbook and rename it to preserve the name even if there are duplicate worksheet names
         var beforeWorksheetName = "Model";
         templateWorkbook.CopySheets(templateWorksheetNames, activeWorkbook, null, activeWorkbook.GetWorksheet(beforeWorksheetName));
         logger.Information($"Drop-in template worksheet added successfully.");

         // Capture individual properties for segment
         foreach (var val in templateWorksheetNames)
         {
            properties["DropInSheetName"] = val;
            properties["DropInSheetCombinedInfo"] = val + " " + properties["DropInSheetPeriodOrder"] + " " + properties["DropInSheetReportingFrequency"];
            ToolkitSegmentWrapper.Track(userProfile, "Drop-in Template Added", properties);
         }
      }
      #endregion

      /// <summary>
      /// For each inserted sheet, rewrites formulas that contain bracketed text through
      /// RemoveExternalReferences. Errors are only logged as warnings, so a failure here never
      /// turns a completed insertion into a failed one.
      /// </summary>
      private void UpdateExternalReferences(IWorkbook activeWorkbook, List<string> worksheetNames)
      {
         try
         {
            var stopwatch = new Stopwatch();
            foreach (var sheetName in worksheetNames)
            {
               stopwatch.Start();
               var worksheet = activeWorkbook.GetWorksheet(sheetName);
               if (worksheet.UsedRange.GetFormulaCells() != null)
               {
                  logger.Information($"Worksheet {sheetName} has {worksheet.UsedRange.GetFormulaCells().GetCells().Count()} formula cells to check for external references.");
                  // Excel bug - when the formula contains a reference to an external document, it will prompt the user for a sheet
                  // Find any cells in the formula that contain external document references and format it properly before inserting the formula       
                  var pattern = @"(\[+.*?\])"; // this should identify anything that looks like [anything1.xlsx]Anything2!
                  foreach (var cell in worksheet.UsedRange.GetFormulaCells().GetCells())
                  {
                     if (Regex.Match(cell.Formula.ToString(), pattern).Success)
                     {
                        //Generate formula without external references
                        var parsedFormula = QuavaNix.MiscUtilities.ExcelRangeParser.RemoveExternalReferences(cell.Formula.ToString());
                        //Insert formula without external references
                        cell.Formula = parsedFormula;
                     }
                  }

                  logger.Information($"Worksheet {sheetName} external references removal took {stopwatch.ElapsedMilliseconds} ms.");
                  // Replacing "=" with itself rewrites every cell containing "=" with the same
                  // text, so its formulas are entered again after the edits above.
                  worksheet.Replace("=", "=");
                  stopwatch.Reset();
               }
            }

         }
         catch (Exception ex)
         {
            logger.Warning("Replacing External File Refs encountered error! Worksheets may contain external references!");
            logger.Warning(ex, ex.Message);
            return;
         }
      }
      /// <summary>
      /// Builds one ribbon entry per offered template or per offered GAAP sheet. It also writes
      /// AddToWorkbook on the shared metadata, and the insert methods later read that flag. It
      /// should therefore run for the workbook that will receive the template. Custom templates
      /// without worksheet metadata always get an entry.
      /// </summary>
      public List<RibbonButtonProperty> GetRibbonButtonProperties(IWorkbook workbook)
      {
         var ribbonButtonProperties = new List<RibbonButtonProperty>();
         try
         {
            var lanvoraWorkbook = new LanvoraWorkbook(workbook);
            var reportingFrequency = lanvoraWorkbook.Model.ColumnManager.PeriodLayout;
            var periodOrder = lanvoraWorkbook.PeriodOrderType();


            foreach (var dropInTemplate in DropInTemplateMetadatas)
            {
               if (dropInTemplate.IsCustom && dropInTemplate.WorksheetMetadata.Count == 0)
               {
                  // Add custom blank template button
                  ribbonButtonProperties.Add(new RibbonButtonProperty(dropInTemplate));
               }
               else
               {
                  foreach (var worksheet in dropInTemplate.WorksheetMetadata)
                  {
                     
                     // Reset first so a flag left from an earlier workbook cannot carry over. It
                     // ends true only when both period order and reporting frequency match.
                     worksheet.AddToWorkbook = false;
                     if (DropInTemplateFilter.IsPeriodOrderCompatible(worksheet, periodOrder, dropInTemplate.IsCustom))
                     {
                        worksheet.AddToWorkbook = DropInTemplateFilter.IsReportingFrequencyCompatible(worksheet, reportingFrequency, dropInTemplate.IsCustom);
                     }
                  }
                  // if "Non-Gaap" custom template from Data Management exists, add Custom template from Data Management to list   
                  if (dropInTemplate.IsCustom == false && addCustomMetadata &&
                      dropInTemplate.WorksheetMetadata.Any(sheet => sheet.SheetName.Contains(this.customLookupString)))
                  {
                     foreach (var customSheet in dropInTemplate.WorksheetMetadata.Where(sheet => sheet.AddToWorkbook))
                     {
                        // IsSingleWorksheet makes InsertDropInTemplate take its single-sheet
                        // branch, which uses Name as the sheet to copy and does not read
                        // WorksheetMetadata.
                        var customWorksheetMetadata = new DropInTemplateMetadata()
                        {
                           Name = customSheet.SheetName,
                           IsSingleWorksheet = true,
                           DownloadUrl = dropInTemplate.DownloadUrl,
                           Version = dropInTemplate.Version,
                           IsCustom = dropInTemplate.IsCustom,
                           SeriesId = dropInTemplate.SeriesId,
                           WorksheetMetadata = null
                        };
                        ribbonButtonProperties.Add(new RibbonButtonProperty(customWorksheetMetadata));
                     }
                  }
                  else if (dropInTemplate.WorksheetMetadata.Any(sheet => sheet.AddToWorkbook))
                  {
                     // Add template worksheet button
                     ribbonButtonProperties.Add(new RibbonButtonProperty(dropInTemplate));
                  }
               }
            }
            return ribbonButtonProperties;
         }
         catch (Exception ex)
         {
            // Logged at Information level and then rethrown, so the caller still sees the failure.
            logger.Information(ex, "Error occurred while getting drop-in template inserter ribbon button properties.");
            throw;
         }
      }
      #region Utility methods
      /// <summary>
      /// Changes names in place and returns a new list sorted by name. Example: "Revenue
      /// (Annual-Grouped)" becomes "Revenue" after the suffix is removed and the spaces are
      /// trimmed.
      /// </summary>
      private List<DropInTemplateMetadata> ProcessDropInTemplateMetadatas(List<DropInTemplateMetadata> metadatas)
      {
         foreach (var metaData in metadatas)
         {
            metaData.Name = metaData.Name.Replace("(Annual-Grouped)", "").Trim();
         }
         return metadatas.OrderBy(m => m.Name).ToList();
      }
      /// <summary>
      /// Renames the template sheet to the first free "name (n)", counting from 1. Example: if
      /// "Revenue" and "Revenue (1)" exist in the active workbook, the sheet becomes "Revenue (2)".
      /// A name that is not taken is left unchanged.
      /// </summary>
      private void HandleDuplicateWorksheetName(IWorkbook activeWorkbook, IWorksheet worksheet)
      {
         if (activeWorkbook.CheckWorksheetExists(worksheet.Name))
         {
            var worksheetCount = 1;
            while (activeWorkbook.CheckWorksheetExists(worksheet.Name + $" ({worksheetCount})"))
               worksheetCount++;

            worksheet.Name = worksheet.Name + $" ({worksheetCount})";
         }
      }
      #endregion
   }
}
