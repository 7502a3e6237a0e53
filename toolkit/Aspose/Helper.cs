namespace Aspose
{
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    using XlInterface;

    using AspCel=Cells;

    /// <summary>
    /// One or more helper functions used in conjunction with Aspose.Cells.
    /// </summary>
    public static class Helper
    {
        #region Public Methods

        /// <summary>
        /// This method returns the address in the A1 format.
        /// If rowAbsolute = false, columnAbsolute = false: A1
        /// If rowAbsolute = true, and columnAbsolute = false: A$1
        /// If rowAbsolute = false, and columnAbsolute = true: $A1
        /// If rowAbsolute = true, and columnAbsolute = true: $A$1
        /// 
        /// If external is true, the workbook name is also included, in addition to worksheet name and cell address:
        /// '[x.xlsx]Sheet2'!$A$1
        ///
        /// Otherwise, if <paramref name="includeWorksheetName"/> is true, the worksheet name is included:
        /// Sheet2!$A$1
        /// </summary>
        /// <param name="address">        either entire column or row range, or specific cell address (no worksheet, table, or range specifiers)
        /// </param>
        /// <param name="workbookFullName">workbook name used for external references
        /// </param>
        /// <param name="worksheetName">sheet name (no worksheet-based table specification)
        /// </param>
        /// <param name="rowAbsolute">true implies need absolute row
        /// </param>
        /// <param name="columnAbsolute">true implies need absolute column
        /// </param>
        /// <param name="external">true implies the workbook name is included in front of the worksheet name
        /// </param>
        /// <param name="includeWorksheetName">true implies the worksheet name is included
        /// </param>
        /// <returns>formatted address
        /// </returns>
        public static string GetAddress(string address, string workbookFullName, string worksheetName, bool rowAbsolute, bool columnAbsolute, bool external, bool includeWorksheetName)
		{
			var cellAddresses = AddressParser.GetCellAddresses(address);
			StringBuilder fullAddressValue = new StringBuilder();
			// Entire-row or column ranges, and addresses the parser finds no cells in, skip the
			// per-cell loop. Only this path checks the first character of the address.
			if (cellAddresses == null || cellAddresses.Count() == 0 ||
				AddressParser.EntireRowOrColumnRangeRegex.IsMatch(address))
			{
				// address is an entire row or column range, or holds no cell addresses
				string[] rows = address.Split(':');

				// The first character decides which flag applies: a digit means rows ("1:3"), a
				// letter means columns ("A:C"). Only the first and last parts are kept, so "1:3"
				// with rowAbsolute gives "$1:$3".
				if ((rowAbsolute && char.IsDigit(rows[0].ToCharArray()[0])) ||
					(columnAbsolute && char.IsLetter(rows[0].ToCharArray()[0])))
				{
					fullAddressValue.Append("$" + rows[0] + ":$" + rows[rows.Length - 1]);
				}
				else
				{
					fullAddressValue.Append(address);
				}
			}
			else
			{
				// address is 'A1' style with possible ':' for a range

				foreach (var item in cellAddresses)
				{
					string addVal = item.Value;

					// Replace changes every occurrence of the matched text. With both flags, "B12"
					// becomes "$B12" and then "$B$12".
					if (columnAbsolute)
					{
						string columnAbs = AddressParser.AbsoluteColumnRegex.Match(addVal).Value;
						addVal = addVal.Replace(columnAbs, "$" + columnAbs);
					}

					if (rowAbsolute)
					{
						string rowAbs = AddressParser.AbsoluteRowRegex.Match(addVal).Value;
						addVal = addVal.Replace(rowAbs, "$" + rowAbs);
					}

					// The first address is appended bare and each later one after ":", so two cell
					// addresses give "A1:B2".
					if (string.IsNullOrEmpty(fullAddressValue.ToString()))
					{
						fullAddressValue.Append(addVal);
					}
					else
					{
						fullAddressValue.Append(":" + addVal);
					}
				}
			}

			// external takes precedence over includeWorksheetName. The sheet name is always quoted
			// here, as in "'[x.xlsx]Sheet2'!$A$1".
			if (external)
			{
				return "'[" + workbookFullName + "]" + worksheetName + "'!" + fullAddressValue.ToString();
			}

			if (includeWorksheetName)
			{
				// NameIdentifier combines the address and the sheet name into the qualified form
				// returned here.
				var nameIdentifier = new NameIdentifier(fullAddressValue.ToString(), worksheetName);
				return nameIdentifier.FullIdentifier;
			}

			return fullAddressValue.ToString();
		}

		/// <summary>
		/// Returns true if the worksheet name needs single quotes when used in a formula.
		/// </summary>
		/// <param name="worksheetName">
		/// </param>
		/// <returns>
		/// </returns>
		public static bool NeedQuoteInFormula(string worksheetName)
		{
			return AspCel.CellsHelper.NeedQuoteInFormula(worksheetName);
		}
        #endregion Public Methods
    }
}
