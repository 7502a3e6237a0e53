using System;
using QuavaNix.Construct;
using System.Collections.Generic;
using System.Linq;
using SourceFileManagement.Helpers;
using SourceFileManagement.ModelContextConstructs;
using SourceFileManagement.SourceFiles;
using SourceFileManagement.TableGenerator.Constructs;
using XlInterface;

namespace FunctionsMapperCore.CheckingFilters
{
	/// <summary>
	/// Checks each generated value by comparing the model row's description with the filing line's
	/// column-1 text. Looser comparisons are tried in turn (subheaders, acronyms, descriptive
	/// headers) until one is similar.
	/// </summary>
	public class ColumnADescriptionComparisonFilter : IValuesFilter
	{
		private readonly IModelContext modelContext;
		private readonly bool strictMode;

		public string Name
		{
			get => "Column A Description Comparison Filter";
		}
		/// <summary>
		/// In these sections subheader text is never prepended. A failed direct comparison marks
		/// the values non-matching here, though the acronym step can still overwrite that.
		/// </summary>
		private readonly List<string> sectionsToExcludeFromCheckingSubheaders = new List<string>()
		{
			"MO_Section_BalanceSheet",
			"MO_Section_IncomeStatement",
			"MO_Section_CumulativeCashFlowStatement",
			"MO_Section_CashFlowStatement"
		};

		public ColumnADescriptionComparisonFilter(IModelContext modelContext, bool strictMode = false)
		{
			this.modelContext = modelContext;
			this.strictMode = strictMode;	// If true, the number of significant digits used for comparison is capped at 2
		}

		public CheckingFilterResult Filter(List<SourceFileTableValue> valuesToFilter, IndexedCell cellToTest)
		{
			// Try out both the same cell in the current period and the filing relative period. Whichever one yields more matches (the filing
			// relative period wins ties) should be chosen as the cell to use to determine the appropriate number of significant digits to check.

			var sameLineInCurrentPeriodCell = cellToTest.Cell;
			var sameLineInFilingRelativePeriodCell = Utilities.GetSameLineInFilingRelativePeriodCell(modelContext, cellToTest.Cell);
			var currentPeriodResult = Filter(valuesToFilter, cellToTest, sameLineInCurrentPeriodCell);
			var filingRelativePeriodResult = Filter(valuesToFilter, cellToTest, sameLineInFilingRelativePeriodCell);

			// Only entries whose similarity flag is true are counted. Entries without similarity
			// info count as zero.
			var currentPeriodMatches = currentPeriodResult.MatchingValues.Count(x => x.Value.SimilarityInfo?.Item3 ?? false);
			var filingRelativePeriodMatches = filingRelativePeriodResult.MatchingValues.Count(x => x.Value.SimilarityInfo?.Item3 ?? false);

			if (currentPeriodMatches > filingRelativePeriodMatches)
			{
				return currentPeriodResult;
			}
			else
			{
				return filingRelativePeriodResult;
			}
		}

		private CheckingFilterResult Filter(List<SourceFileTableValue> valuesToFilter, IndexedCell cellToTest, IRange cellToCompareDigits)
		{
			var result = new CheckingFilterResult(this.Name, valuesToFilter, cellToTest);
			// A missing cell or an empty value falls back to the previous-period cell.
			var sameLineInCurrentPeriodValueAsString = cellToCompareDigits?.Value?.ToString();

			if (sameLineInCurrentPeriodValueAsString == null)
			{
				// Maybe the same line in the current period is the filing relative period. Try to see if we can find a value in the previous period.
				cellToCompareDigits = Utilities.GetPreviousPeriodCell(modelContext, cellToTest.Cell);
				sameLineInCurrentPeriodValueAsString = cellToCompareDigits?.Value?.ToString();
			}

			// With no value in either cell, the digit count is taken from "0".
			var numDigitsForComparison = Constant.GetNumberOfSignificantDigits(sameLineInCurrentPeriodValueAsString ?? "0");

			if (this.strictMode)
			{
				if (numDigitsForComparison > 2)
				{
					numDigitsForComparison = 2;
				}
			}

			// The comparison runs once per filing line, and its outcome is applied to every value
			// on that line.
			var groupedCodes = valuesToFilter.GroupBy(v => v.SourceFileLine);

			var colAString = cellToTest.Cell.ChangeColumns(1).Value?.ToString();
			colAString = DescriptionHelper.AttemptToRemoveUnitStringFromColADescription(colAString, cellToTest.Cell);

			// Without a description nothing can be compared. Every value fails, and the per-line
			// checks are skipped.
			if (string.IsNullOrWhiteSpace(colAString))
			{
				valuesToFilter.ToList().ForEach(v => result.AddOrOverwriteNonMatchingValue(v, "Column A description doesn't exist"));
				return result;
			}

			foreach (var group in groupedCodes)
			{
				var sourceFileLine = group.Key;
				var values = group.ToList();

				if (sourceFileLine.TableBlockRowIndex == null)
				{
					// Indeterminate values neither pass nor fail in the runner.
					values.ForEach(v => result.AddOrOverwriteIndeterminateValue(v, "This source file line is not part of a table"));
				}
				else
				{
					// SingleOrDefault throws if two cells share this row and column index 1.
					var tableCell = sourceFileLine.TableBlock.CellBlocks.SingleOrDefault(c => c.RowIndex == sourceFileLine.TableBlockRowIndex && c.ColumnIndex == 1);
					
					if (string.IsNullOrWhiteSpace(tableCell?.Text))
					{
						values.ForEach(v => result.AddOrOverwriteNonMatchingValue(v, "Mapped filing description doesn't exist"));
					}
					else
					{
						// Comparison Case 1. We can get the column A description from the filing directly (not as the concatenation of subheader values which may or may not retreat), so we can compare it directly:
						(Boolean similar, double score, double secondaryScore) comparisonResult = DescriptionHelper.AreDescriptionsSimilar(tableCell.Text, colAString, numDigitsForComparison);

						if (!comparisonResult.similar)
						{
							// Comparison Case 2. Similar to above, but we try to add values from the parent cells, which may increase the similarity of the comparison string if, e.g., the column A description is added somewhere.
							// (NOTE: We should only do this for certain sections, since it is possible for the column A description to be added to source file line mapped strings that otherwise
							// are able to exactly match the Lanvora column A description. An example is the BS -> FS changes we made for the model comparison project.)
							GardaNia.LanvoraNames.SectionHeader sectionHeader = modelContext.GetSectionHeader(cellToTest);

							if (sectionsToExcludeFromCheckingSubheaders.Any(s => s == sectionHeader.Name)) 
							{
								values.ForEach(v => result.AddOrOverwriteNonMatchingValue(v, 
									"Column A description is not similar to the source file line description"));
							}

							// The row index cannot be null here, because that case was handled
							// above.
							List<int> subHeaderRows = sourceFileLine.TableBlock.GetNearestAdjacentSubHeaderRowsAssociatedWithRow(sourceFileLine.TableBlockRowIndex.Value);
							if (subHeaderRows.Any() && !sectionsToExcludeFromCheckingSubheaders.Any(s => s == sectionHeader.Name))
							{
								// Subheader texts are joined in CellBlocks order and prepended to
								// the line's own text.
								var subHeaderString = string.Join(" ", sourceFileLine.TableBlock.CellBlocks.Where(c => subHeaderRows.Contains(c.RowIndex) && c.ColumnIndex == 1).Select(c => c.Text).ToList());
								comparisonResult = DescriptionHelper.AreDescriptionsSimilar(subHeaderString + " " + tableCell.Text, colAString, numDigitsForComparison);
							}
						}

						// From here on this holds the raw filing text. If the acronym step runs,
						// it is left without dots and with expanded acronyms, and the
						// descriptive-header comparison below uses that form.
						var mappedDescription = tableCell.Text;
						if (!comparisonResult.similar)
						{
							// Comparison Case 3. Similar to above, but we try to see if replacing acronyms present in one statement but not the other can increase scores
							// e.g., in the balance sheet, we don't want to always include the acronym next to the description, but this causes problems when
							// comparing against the column A description which includes the full name. This does introduce greater possibilities for false
							// positives, so we need to be careful
							mappedDescription = mappedDescription.Replace(".", "");
							// Dots are removed from both sides, so "U.S." and "US" compare as the
							// same text.
							var columnADescription = colAString.Replace(".", "");

							// Expansion is applied in one direction only. The reverse direction is
							// tried only when the first finds no equivalents.
							if (DescriptionHelper.TryGetEquivalentWordsForAcronyms(mappedDescription, columnADescription, out Dictionary<string, string> equivalentAcronymDictionary))
							{
								foreach (var kvp in equivalentAcronymDictionary)
								{
									mappedDescription = mappedDescription.Replace(kvp.Key, kvp.Value);
								}
							}
							else if (DescriptionHelper.TryGetEquivalentWordsForAcronyms(columnADescription, mappedDescription, out Dictionary<string, string> equivalentAcronymDictionaryv2))
							{
								foreach (var kvp in equivalentAcronymDictionaryv2)
								{
									columnADescription = columnADescription.Replace(kvp.Key, kvp.Value);
								}
							}
							comparisonResult = DescriptionHelper.AreDescriptionsSimilar(mappedDescription, columnADescription, numDigitsForComparison);
						}
						foreach (var matchingValue in values)
						{
							// Every value on the line shares the same comparison outcome unless
							// its own descriptive headers produce a match.
							if (comparisonResult.similar)
							{
								result.AddOrOverwriteMatchingValue(matchingValue, "Column A description is similar to the source file line description", (comparisonResult.score, comparisonResult.secondaryScore, comparisonResult.similar));
							}
							else
							{
								List<string> descriptiveHeaders = null;
								// A value without a table cell has no descriptive headers and
								// falls through to the last branch.
								if (matchingValue.TableCell != null)
								{
									descriptiveHeaders = matchingValue.TableCell.GetDescriptiveHeaders();
								}

								// Comparison Case 4. If the above cases don't yield success, we should try including the descriptive headers
								// from the values' table cells. This is in general less accurate since it will introduce many top-level description
								// strings that make otherwise common descriptions look more 'similar' to the column A descriptions. The exception is
								// if we are comparing to the blended average row in the model, in which case errors resulting from failures to achieve
								// similarity when there are no descriptive headers will not occur.
								if (descriptiveHeaders != null && descriptiveHeaders.Any())
								{
									// We need to match against the source file line description plus all the descriptive headers
									var altMatchResult = DescriptionHelper.AreDescriptionsSimilar(mappedDescription + " " + string.Join(" ", descriptiveHeaders), colAString, numDigitsForComparison);
									if (altMatchResult.Item1)
									{
										result.AddOrOverwriteMatchingValue(matchingValue, "Column A description is similar to the concatenated source file line description and descriptive headers", (altMatchResult.Item2, altMatchResult.Item3, altMatchResult.Item1));
									}
									else if (!result.NonMatchingValues.ContainsKey(matchingValue))
									{
										// Stored with its similarity flag false. Such entries are
										// not counted when choosing between the two reference
										// cells.
										result.AddOrOverwriteMatchingValue(matchingValue, "Column A description is not similar to the concatenated source file line description and descriptive headers", (altMatchResult.Item2, altMatchResult.Item3, altMatchResult.Item1));
									}
								}
								else if (!result.NonMatchingValues.ContainsKey(matchingValue))
								{
									result.AddOrOverwriteMatchingValue(matchingValue, "No descriptive headers available for comparison", (comparisonResult.score, comparisonResult.secondaryScore, comparisonResult.similar));
								}

							}

						}
					}
				}
			}

			return result;
		}
	}
}
