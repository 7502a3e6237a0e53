/*
 * Wraps one Excel defined name together with the workbook it belongs to, and maps COM failures to
 * library results. A failed rename becomes NameNotAddedException, and an unresolvable range
 * becomes null. RefersTo normalises formulas so that each one starts with "=". RefersToValue reads
 * through RefersToRange when the name resolves to cells, and otherwise unquotes a string-constant
 * formula. Writes to RefersToValue and RefersToRange go through the workbook's AddName methods
 * rather than through the COM object.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Runtime.InteropServices;
using XlInterface;
using XlInterface.Exceptions;

namespace Interop
{
    public class Name : IName<Microsoft.Office.Interop.Excel.Name>
    {
        public Name(Microsoft.Office.Interop.Excel.Name name, IWorkbook workbook)
        {
            Self = name;
            Workbook = workbook;
        }

        public virtual Microsoft.Office.Interop.Excel.Name Self { get; }

        public IWorkbook Workbook { get; }

        public virtual NameIdentifier NameIdentifier => new NameIdentifier(Self.Name);
        
        /// <summary>
        /// Gets or sets the identifier of the name, which should be free of any separation mark.
        /// https://docs.microsoft.com/en-us/dotnet/api/microsoft.office.interop.excel.name.namelocal?view=excel-pia
        /// </summary>
        /// <exception cref="NameNotAddedException">
        /// Thrown when the new name cannot be set, e.g. when it conflicts with an existed name in the scope of the name.
        /// </exception>
        public virtual string Identifier
        {
            get => Self.NameLocal;
            set
            {
                try
                {
                    Self.NameLocal = value;
                }
                catch (COMException)
                {
                    throw new NameNotAddedException(value);
                }
            }
        }

        /// <summary>
        /// Scope is decided by comparing the Excel parent's Name with the wrapped workbook's Name,
        /// so a worksheet parent gives false.
        /// </summary>
        public virtual bool IsWorkbookScoped => Self.Parent.Name == Workbook.Name;

        public string RefersTo
        {
            get => Self.RefersTo?.ToString();
            set
            {
                // A null value is stored as the empty-string constant formula, which RefersToValue
                // later reads back as "".
                var eq = value ?? "=\"\"";
                eq = eq.StartsWith("=") ? eq : "=" + eq;
                Self.RefersTo = eq;
            }
        }

        public virtual object RefersToValue
        {
            get
            {
                var range = RefersToRange;
                var refersTo = RefersTo;
                if (range != null)
                {
                    return range.Value;
                }
                // A string constant is unquoted here. For example, ="abc" has length 6, so
                // Substring(2, 3) yields abc.
                if (refersTo != null && refersTo.StartsWith("=\"") && refersTo.EndsWith("\""))
                {
                    return refersTo.Substring(2, refersTo.Length - 3);
                }
                return refersTo;
            }
            set
            {
                // Passes the name's current identifier, so the name is redefined under the same
                // identifier rather than edited in place.
                Workbook.AddNameByRefersToValue(Identifier, value?.ToString(), true);
            }
        }

        public virtual IRange RefersToRange
        {
            get
            {
                // A COM failure while resolving the range is reported as null, which RefersToValue
                // relies on to fall back to the formula text.
                try
                {
                    return new Range(Self?.RefersToRange);
                }
                catch (COMException)
                {
                    return null;
                }
            }
            set
            {
                Workbook.AddName(Identifier, value, true);
            }
        }

        /// <summary>
        /// Indicates whether the visibility of the defined name in the worksheet where it applies is turned on.
        /// https://docs.microsoft.com/en-us/dotnet/api/microsoft.office.interop.excel.name.visible?view=excel-pia
        /// </summary>
        public virtual bool Visible
        {
            get => Self.Visible;
            set
            {
                Self.Visible = value;
            }
        }
        
        public virtual void Delete()
        {
            Self.Delete();
        }

        /// <summary>
        /// Matches a bracketed workbook name followed by a sheet part and "!". For example,
        /// ='C:\[Book1.xlsx]Sheet1'!A1 matches, while =Sheet1!A1 and a null formula do not.
        /// </summary>
        public virtual bool IsReferredAreaExternalLink =>
            System.Text.RegularExpressions.Regex.IsMatch(RefersTo ?? "", @"\[[^\]]+\][^!]*!");
    }
}
