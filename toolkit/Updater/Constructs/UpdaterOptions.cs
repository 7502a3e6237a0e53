using System;
using ToolkitUtilities.Constructs;
using ToolkitUtilities;

namespace Updater.Constructs
{
	/// <summary>
	/// Represents the possible options to use when executing MergeConflicts.
	/// </summary>
	public class UpdaterOptions
	{
		/// <summary>
		/// Gets a value indicating whether the merge should should preserve the drivers or
		/// should fundamentally rebuild the model.
		/// </summary>
		/// <value><c>true</c> if should preserve drivers; otherwise, <c>false</c>.</value>
		public bool PreserveDrivers { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="T:Updater.Constructs.UpdaterOptions"/> is preserve
		/// VBA Modules over Lanvora VBA Modules.
		/// </summary>
		/// <value><c>true</c> if is preserve VBA modules; otherwise, <c>false</c>.</value>
		public bool PreserveVbaModules { get; }

		/// <summary>
		/// Gets a value indicating whether a VarianceReport is created at the conclusion of the merge
		/// or not.
		/// </summary>
		/// <value><c>true</c> if create variance report; otherwise, <c>false</c>.</value>
		public bool CreateVarianceReport { get; }

		/// <summary>
		/// Gets a value indicating whether or not the VarianceReport is created in the Custom workbook or
		/// in its own fresh new workbook.
		/// </summary>
		/// <value><c>true</c> if is variance report in custom workbook; otherwise, <c>false</c>.</value>
		public bool CreateVarianceTab { get; }

		/// <summary>
		/// Gets the automatic conflict resolution choice.
		/// </summary>
		/// <value>The automatic conflict resolution choice.</value>
		public MergeConflictChoice AutoConflictResolutionChoice { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="T:Updater.Constructs.UpdaterOptions"/> uses
		/// the heat map format for this merge.
		/// </summary>
		/// <value><c>true</c> if heat map; otherwise, <c>false</c>.</value>
		public bool GenerateHeatMap { get; }

		/// <summary>
		/// Gets the Updater's MergeConflict Graphical User Interface (if any).
		/// </summary>
		/// <value>The merge conflict GUI.</value>
		public IConflictResolutionGui ConflictResolutionGui { get; }

		/// <summary>
		/// Gets a value indicating whether or not the row that the merge modifies should try to preserve
		/// the position of its cell contents, rather than build off of bottom rows only.
		/// </summary>
		/// <value><c>true</c> if is preserve the row position for the input modification.</value>
		public bool PreserveRowPositioning { get; }
		/// <summary>
		/// Whether custom columns are kept through the merge. Defaults to false.
		/// </summary>
		public bool PreserveCustomColumns { get; }

		/// <summary>
		/// Gets a value indicating whether row groupings should be preserved.
		/// </summary>
		/// <value><c>true</c> if row groupings should be preserved; otherwise, <c>false</c>.</value>
		public bool PreserveRowGroupings { get; }

				/// <summary>
				/// Initializes a new instance of the <see cref="T:Updater.Constructs.UpdaterOptions"/> class.
				/// </summary>
				/// <param name="preserveDrivers">A value indicating whether the merge should should preserve the
				/// drivers or should fundamentally rebuild the model.</param>
				/// <param name="preserveVbaModules">A value indicating whether the merge should preserve VBA modules
				/// or Lanvora VBA Modules.</param>
				/// <param name="createVarianceReport">A value indicating whether a VarianceReport is created at the
				/// conclusion of the merge or not.</param>
				/// <param name="createVarianceReportTab">A value indicating whether or not the VarianceReport is
				/// created in the Custom workbook or in its own fresh new workbook.</param>
				/// <param name="autoConflictResolution">Automatic conflict resolution to use.</param>
				/// <param name="generateHeatMap">A value indicating whether this
				/// <see cref="T:Updater.Constructs.UpdaterOptions"/> uses the heat map format for this merge.</param>
                /// <param name="mergeConflictGui">Merge conflict GUI.</param>
				/// <param name="preserveRowPositioning">A value indicating whether or not the row position
				/// should be preserved when building a mod.</param>
				/// <param name="preserveCustomColumns">A value indicating whether custom columns should be
				/// preserved.</param>
				/// <param name="preserveRowGroupings">A value indicating whether row groupings should be
				/// preserved.</param>
            public UpdaterOptions(bool preserveDrivers, bool preserveVbaModules = false,
                                  bool createVarianceReport = true, bool createVarianceReportTab = false,
                                  MergeConflictChoice autoConflictResolution = default(MergeConflictChoice),
                                  bool generateHeatMap = false,
                                  IConflictResolutionGui mergeConflictGui = null,
                                  bool preserveRowPositioning = false,
                                  bool preserveCustomColumns = false,
                                  bool preserveRowGroupings = false)
        {
            PreserveDrivers = preserveDrivers;
            PreserveVbaModules = preserveVbaModules;
            CreateVarianceReport = createVarianceReport;
            // Backed by the createVarianceReportTab parameter. It has effect only when a variance
            // report is created.
            CreateVarianceTab = createVarianceReportTab;
            AutoConflictResolutionChoice = autoConflictResolution;
            GenerateHeatMap = generateHeatMap;
            ConflictResolutionGui = mergeConflictGui;
            PreserveRowPositioning = preserveRowPositioning;
            PreserveCustomColumns = preserveCustomColumns;

            // Treats default(MergeConflictChoice) as "no automatic choice". Calling with only
            // preserveDrivers therefore always throws, so callers must pass a non-default choice
            // or a GUI. Properties set before this point are discarded with the object.
            if (autoConflictResolution == default(MergeConflictChoice) && mergeConflictGui == null)
            {
                // you need either an automated conflict resolution or a graphical interface to resolve conflicts.
                throw new ArgumentException("If the MergeConflictChoice is null, then a conflict GUI must be provided");
            }
            
            // Assigned after validation. This is harmless, because a thrown exception means no
            // instance is returned.
            PreserveRowGroupings = preserveRowGroupings;
		}
	}
}
