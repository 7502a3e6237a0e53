namespace SourceFileManagement.PeriodIdentification
{
	/// <summary>
	/// A period found in a text: its type (Q, H, FY), its number within the year and its year, each when found.
	/// </summary>
	public record IdentifiedPeriod(string PeriodType, string PeriodNumber, string Year)
	{
		/// <summary>
		/// The number must be present exactly when the type is not FY. For example, "Q1-2020" and
		/// "FY2020" qualify, but "Q-2020" or "FY1-2020" do not.
		/// </summary>
		public bool IdentifiedAsFullyQualifiedLanvoraPeriod => PeriodType != null && Year != null && (PeriodType == "FY") == (PeriodNumber == null);

		// Lanvora period identifier format, e.g. Q1-2020, H2-2020, FY2020
		public string Identifier => PeriodType + PeriodNumber + (Year == null ? string.Empty : (PeriodType == null || PeriodType == "FY" ? string.Empty : "-") + Year);

		public override string ToString()
		{
			return Identifier;
		}
	}
}
