/*
 * Wraps a conditional-formatting collection made of groups, each holding several conditions. Count
 * reports the groups. GetConditions flattens every condition of every group into one list of
 * FormatCondition wrappers.
 */
namespace Aspose
{
    using System.Collections.Generic;

    using XlInterface;

    using Cells;

    public class FormatConditions : FormatConditions<ConditionalFormattingCollection>, IFormatConditions
    {
        public FormatConditions(ConditionalFormattingCollection conditions) : base(conditions)
        {
        }

        #region IFormatConditions Implementation

        /// <summary>
        /// Counts groups, not conditions. For example, two groups of three conditions give Count 2
        /// but six entries from GetConditions.
        /// </summary>
        public int Count()
        {
            return Self.Count;
        }

        public IEnumerable<IFormatCondition> GetConditions()
        {
            var conditions = new List<IFormatCondition>();
            // Conditions come out in group order, then in index order within each group.
            foreach (FormatConditionCollection conditionCollection in Self)
            {
                for (var i = 0; i < conditionCollection.Count; i++)
                {
                    var condition = conditionCollection[i];
                    conditions.Add(new FormatCondition(condition));
                }
            }

            return conditions;
        }

        #endregion
    }
}
