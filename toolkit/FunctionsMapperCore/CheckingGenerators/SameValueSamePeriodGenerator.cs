using System.Collections.Generic;
using System.Linq;
using FunctionsMapperCore.Enums;
using FunctionsMapperCore.CheckingFilters;
using SourceFileManagement;
using SourceFileManagement.SourceFiles;
using XlInterface;

namespace FunctionsMapperCore.CheckingGenerators
{
	/// <summary>
	/// Generator that looks for the cell's value itself in the source doc for the correct period.
	/// </summary>
	public class SameValueSamePeriodGenerator : IValuesGenerator
	{
		private SourceFileManager sourceFileManager;

		public SameValueSamePeriodGenerator(SourceFileManager sourceFileManager)
		{
			this.sourceFileManager = sourceFileManager;
		}

		public string Name => "Same Value Same Period";

		/// <summary>
		///  Get matching values for the cell itself.
		/// </summary>
		public (List<PotentialGeneratedValue>, string) GetPotentialMatchingValues(QuavaNix.Construct.IndexedCell cellToTest, bool autoHardcoding)
		{
			IRange cellToFindMatchFor = cellToTest.Cell;

			// Cell must contain a numerical value.  If so, get its value as a double
			var (isNumeric, errorMessage) = Utilities.ValidateCellValueIsNumeric(cellToFindMatchFor, "same cell");
			if (!isNumeric)
				return (new List<PotentialGeneratedValue>(), errorMessage);

			// Cannot fail: the check above ran TryParse on the same string.
			bool cellIsNegative = double.Parse(cellToFindMatchFor.Value.ToString()) < 0;
			var scaledAndRoundedValues = new Constant(cellToFindMatchFor).GetScaledAndRoundedValuesWithWeights();

			// this error will be raised when the value is 0
			if (scaledAndRoundedValues.Count == 0) 
				return (new List<PotentialGeneratedValue>(), $"Unable to get any scaled values to test for the cell value {cellToTest.Cell.Value}");

			// Searches only the cell's own period, with every scaled and rounded candidate.
			var matchingValues = sourceFileManager
				.GetMatchingValues(cellToTest.Period.Identifier, scaledAndRoundedValues.Values.SelectMany(x => x), SourceFileManager.PeriodSearchOptions.Primary).Item1;

			if (!matchingValues.Any())
				return (new List<PotentialGeneratedValue>(), $"Unable to find any matching values in the source files for all scaled transformation of the cell value {cellToTest.Cell.Value}");

			return (matchingValues
					.Select(potentialValue => new PotentialGeneratedValue(this,
						potentialValue.Item1,
						$"The matching value ${potentialValue.Item1.Value} was found in a matching period columns.",
						new NumberRepresentationFactor(scaledAndRoundedValues.First(kvp => kvp.Value
							.Any(vw => vw.Item1 == potentialValue.Item1.Value)).Key, cellIsNegative != potentialValue.Item1.ParsedAsNegative),
						potentialValue.Item2))
					.Distinct().ToList(), null);
		}
	}
}
