using System;
using QuavaNix;
using ToolkitUtilities;
using Updater.Utilities;
using XlInterface;

namespace Updater.Constructs
{
		/// <summary>
		/// Represents one formula to convert - the cells along with the target and source workbook
		/// and a convert method which performs the conversion and comments the cell on failure.
		/// </summary>
		public struct FormulaToConvert
		{
				/// <summary>
				/// Gets the target IRange for the formula to convert.
				/// </summary>
				/// <value>The target IRange of the cell in the target workbook.</value>
				public IRange TargetCell { get; }

				/// <summary>
				/// Gets the source IRange for the formula to convert.
				/// </summary>
				/// <value>The source IRange of the cell in the source workbook.</value>
				public IRange SourceCell { get; }

				/// <summary>
				/// Gets the source workbook to convert from.
				/// </summary>
				/// <value>The source workbook.</value>
				public LanvoraWorkbook SourceWorkbook { get; }

				/// <summary>
				/// Gets the target workbook to convert to.
				/// </summary>
				/// <value>The target workbook.</value>
				public LanvoraWorkbook TargetWorkbook { get; }

				/// <summary>
				/// Initializes a new instance of the <see cref="T:Updater.Constructs.FormulaToConvert"/> struct.
				/// </summary>
				/// <param name="targetCell">Target cell.</param>
				/// <param name="sourceCell">Source cell.</param>
				/// <param name="sourceWorkbook">Source workbook.</param>
				/// <param name="targetWorkbook">Target workbook.</param>
				public FormulaToConvert(IRange targetCell, IRange sourceCell, LanvoraWorkbook sourceWorkbook, LanvoraWorkbook targetWorkbook)
				{
				    TargetCell = targetCell;
				    SourceCell = sourceCell;
				    SourceWorkbook = sourceWorkbook;
				    TargetWorkbook = targetWorkbook;
				}

				/// <summary>
				/// Translates the formula of the source cell into the target cell of the target workbook,
				/// highlighting and commenting the target cell if the translation fails.
				/// </summary>
				public void Convert()
				{
						// A source cell with no formula is left alone: plain values are not copied
						// to the target.
						if (SourceCell.HasFormula)
						{
								try
								{
										// If translation or assignment throws, the exception is
										// caught and the target is highlighted and commented. One
										// bad formula therefore never stops the caller's batch.
										TargetCell.Formula = SourceWorkbook.TranslateFormula(SourceCell, TargetCell, TargetWorkbook).Result;
								}
								catch (Exception)
								{
										CellCommentHandler.HighlightAndComment(TargetCell, CellComments.UnableToUpdateFormula);
								}
						}
				}
		}
}
