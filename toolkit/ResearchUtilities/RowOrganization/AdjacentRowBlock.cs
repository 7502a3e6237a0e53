/*
 * Groups worksheet rows under a section header name as a list of same-format child blocks.
 */
using System.Collections.Generic;
using System.Linq;

namespace ResearchUtilities.RowOrganization
{
	public class AdjacentRowBlock
	{
		public AdjacentRowBlock(string sectionHeaderName)
		{
			this.ChildBlocks = new List<SameFormatAdjacentRowBlock>();
			this.SectionHeaderName = sectionHeaderName;
		}

		public List<SameFormatAdjacentRowBlock> ChildBlocks { get; set; }
		public string SectionHeaderName { get; set; }

		/// <summary>
		/// Builds a new list on each access, in child-block order; adding to it does not change any
		/// child block.
		/// </summary>
		public List<WorksheetRow> AllRowsInChildBlocks => this.ChildBlocks.SelectMany(b => b.Rows).ToList();

		internal void AddChildBlock(SameFormatAdjacentRowBlock rowBlock) => this.ChildBlocks.Add(rowBlock);
	}
}
