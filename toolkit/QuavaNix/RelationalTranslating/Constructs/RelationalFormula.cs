using System.Collections.Generic;
using System.Linq;

namespace QuavaNix.RelationalTranslating.Constructs
{
    /// <summary>
    /// Class to hold the results of a relational parse of 
    /// a fully qualified excel formula: ie `=Model!A4`
    /// </summary>
    public struct RelationalFormula
    {
        /// <summary>
        /// Gets a <c>System.String</c> representing the results of the relational
        /// formula parser where all instances of indexable references are replaced with a relational path.
        /// </summary>
        public string RelationalFormulaString { get; }


        /// <summary>
        /// Gets a <c>System.String</c> representing the results of the relational
        /// formula parser where all instances of indexable references are 
        /// replaced with a <see cref="Precedent"/>'s <see cref="Precedent.Address"/>.
        /// 
        /// This preserves the ordering of <see cref="NonAddresses"/> and
        /// <see cref="Precedent"/>s unlike the original structure.
        /// </summary>
        public string OriginalFormula { get; }

        /// <summary>
        /// Gets a <c>System.Collections.Generic.List</c> of type
        /// <see cref="Precedent"/> of all the references within the formula
        /// in the order by which they appear within the formula.
        /// </summary>
        public List<Precedent> Precedents { get; }

        /// <summary>
        /// Gets the relational <see cref="Precedent"/>s within <see cref="Precedents"/>.
        /// </summary>
        public List<Precedent> RelationalPrecedents { get; }

        /// <summary>
        /// Gets a boolean representing if the precedents strongly rely on
        /// referencing the transition columns.
        /// </summary>
        public bool ReferencesTransitionPeriods => this.RelationalPrecedents.Any(p => p.IsTransition);
    

        /// <summary>
        /// Gets a boolean indicating if all <see cref="Precedents"/> were
        /// successfully relationalized.
        /// </summary>
        public bool AllPrecedentsParsed { get; }

        /// <summary>
        /// Gets a <c>System.Collections.Generic.List</c> of type
        /// <c>System.String</c> of all the strings within the formula that are
        /// not references to worksheet cells in the order by which they
        /// appear within the formula, e.g. '&amp;' and '+'.
        /// </summary>
        public List<string> NonAddresses { get; }

        /// <summary>
        /// Initializes an immutable new instance of the <see
        /// cref="RelationalFormula"/> class.
        /// </summary>
        /// <param name="relationalFormula">A formula based on the structure of
        /// relational precedents: `{RowName|ColPrec-NegOffset}'.</param>
        /// <param name="originalFormula">A formula based on the original
        /// authored formula. This will resemble the <paramref
        ///  name="relationalFormula"/> save for the relational precedents.</param>
        /// <param name="nonAddresses">A list of non-cell-indexing formula parts.
        /// These have to do with operators like '&amp;' and '+'.</param>
        /// <param name="precedents">A list of the non-constant precedents.</param>
        public RelationalFormula(
            string relationalFormula,
            string originalFormula,
            List<string> nonAddresses,
            List<Precedent> precedents)
        {
            // Only the references are immutable. The nonAddresses and precedents lists are stored
            // as given, so later changes by the caller show through this struct. A default
            // instance leaves every list null, which makes ReferencesTransitionPeriods throw.
            this.RelationalFormulaString = relationalFormula;
            this.OriginalFormula = originalFormula;
            this.Precedents = precedents;
            // This builds a new list that keeps the relational precedents in formula order. A null
            // precedents list throws ArgumentNullException here from LINQ.
            this.RelationalPrecedents = precedents.Where(p =>  p.IsRelational)
                                                  .ToList();
            // True when every precedent is relational, and also when there are no precedents at
            // all, since 0 equals 0. With 3 precedents of which 2 are relational, this is false.
            this.AllPrecedentsParsed = this.Precedents.Count == this.RelationalPrecedents.Count;
            // The position of each entry matters because NonAddresses is interleaved with
            // Precedents when a formula is rebuilt.
            this.NonAddresses = nonAddresses;
        }
    }
}
