/*
 * Wraps a defined name in a workbook. It exposes the name's text, scope, formula, resolved range
 * and value. Assigning a range or a value goes back through the owning workbook instead of the
 * wrapped name.
 */
namespace Aspose
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;

    using XlInterface;

    using AspCells = Cells;

	public class Name : IName<Cells.Name>
	{
		public Name(AspCells.Name name, IWorkbook workbook)
		{
			Self = name;
			Workbook = workbook;
		}

        public AspCells.Name Self { get; }

        public IWorkbook Workbook { get; }

		public string Identifier
		{
			get
			{
				return Self.Text;
			}
			set
			{
				Self.Text = value;
			}
		}

		public NameIdentifier NameIdentifier => new NameIdentifier(Self.FullText);

		/// <summary>
		/// Sheet index 0 is taken to mean workbook scope.
		/// </summary>
		public bool IsWorkbookScoped => Self.SheetIndex == 0;

		public string RefersTo
		{
			get
			{
				return Self.RefersTo;
			}
			set
			{
				// Null becomes a formula holding an empty string literal, and any leading "=" is
				// removed. For example, "=Sheet1!A1" is stored as "Sheet1!A1".
				string refersTo = value ?? "\"\"";   // was null.  need a value for the underlying value before the # value can be parsed as a date or whatever.
				refersTo = refersTo.StartsWith("=") ? refersTo.Substring(1) : refersTo;
				Self.RefersTo = refersTo;
			}
		}

		public object RefersToValue
		{
			get
			{
				// The range is tried first and calculated if it has a formula but no value yet.
				// Otherwise a quoted literal such as ="abc" (length 6) gives Substring(2, 3),
				// which is abc, and anything else returns RefersTo as is.
				if (RefersToRange != null)
				{
					if (RefersToRange.Formula != null && RefersToRange.Value == null)
					{
						RefersToRange.Calculate();
					}

					return RefersToRange.Value;
				}
				else
				{
					if (RefersTo != null)
					{
						Regex regex = new Regex(@"^=""(.*)""$");
						if (regex.IsMatch(RefersTo))
						{
							return RefersTo.Substring(2, RefersTo.Length - 3);
						}
					}
				}

				return RefersTo;
			}
			set
			{
				// The value is passed as its ToString text, with null kept as null.
				Workbook.AddNameByRefersToValue(Identifier, value != null ? value.ToString() : null, true);
			}
		}

		public IRange RefersToRange
		{
			get
			{
				// The cast requires the owning workbook to be this namespace's Workbook class.
				var range = ((Workbook)Workbook).Self.Worksheets.GetRangeByName(Self.FullText);
				Range refersTo = new Range(range);

				if (range == null)
				{
					return null;
				}

				// A single-cell range is returned as that worksheet cell rather than as a Range.
				if (refersTo.CountCells == 1)
				{
					return refersTo.Worksheet.GetCell(refersTo.Row, refersTo.Column);
				}
				return refersTo;
			}
			set
			{
				Workbook.AddName(Identifier, value, true);
			}
		}

		public bool Visible
		{
			get
			{
				return Self.IsVisible;
			}
			set
			{
				Self.IsVisible = value;
			}
		}

		public virtual bool IsReferredAreaExternalLink
		{
			get
			{
				var referredAreas = Self.GetReferredAreas(true);

				// A null list of referred areas counts as not external.
				return referredAreas?.Any(a => a.IsExternalLink) ?? false;
			}
		}

		/// <summary>
		/// Removes the entry whose key is the string form of this name's full identifier.
		/// </summary>
		public void Delete()
		{
			((Workbook)Workbook).Self.Worksheets.Names.Remove(NameIdentifier.ToString());
		}
	}
}
