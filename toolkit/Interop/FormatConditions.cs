using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using XlInterface;

namespace Interop
{
    /// <summary>
    /// Wraps a range's Excel conditional format collection. It adds conditions from toolkit enums
    /// and lists existing ones as FormatCondition wrappers. The collection may be null when the
    /// object is built, but every member except the finalizer dereferences Self with the
    /// null-forgiving operator and so needs a non-null collection.
    /// </summary>
    public class FormatConditions : FormatConditions<Microsoft.Office.Interop.Excel.FormatConditions>, IFormatConditions
    {
        /// <summary>
        /// The nullable collection is stored by the generic base class and exposed there as Self.
        /// </summary>
        public FormatConditions(Microsoft.Office.Interop.Excel.FormatConditions? formatConditions) : base(formatConditions)
        {
        }

        ~FormatConditions()
        {
            if (Self != null)
            {
                Marshal.FinalReleaseComObject(Self);
            }
        }

        /// <summary>
        /// A null operator is passed to Excel as null, and both formulas are forwarded unchanged.
        /// The four trailing optional arguments get Type.Missing, so Excel uses its defaults for
        /// them.
        /// </summary>
        public virtual FormatCondition Add(FormatConditionType type, FormatConditionOperator? formatConditionOperator = null,
            object? formula1 = null, object? formula2 = null)
        {
            var xlType = type.ToXl();
            XlFormatConditionOperator? op = null;
            if (formatConditionOperator != null)
            {
                op = ((FormatConditionOperator) formatConditionOperator).ToXl();
            }

            return new FormatCondition(
                (Microsoft.Office.Interop.Excel.FormatCondition) Self!.Add(xlType, op, formula1, formula2, 
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing ));
        }

        public int Count()
        {
            return Self!.Count;
        }

        public virtual void Delete()
        {
            Self!.Delete();
        }

        public IEnumerable<IFormatCondition> GetConditions()
        {
            // Entries that are not FormatCondition objects are skipped, so fewer wrappers can be
            // yielded than Count reports.
            foreach (var condition in Self!)
            {
                if (condition is Microsoft.Office.Interop.Excel.FormatCondition formatCondition)
                {
                    // Each yielded wrapper has its own finalizer that releases its condition.
                    yield return new FormatCondition(formatCondition);
                }
            }
        }
    }
}
