/*
 * Bundles a list of value generators and a list of value filters with a function that derives the
 * minimum number of generators from a list of potential generated values.
 */
using FunctionsMapperCore.CheckingFilters;
using System;
using System.Collections.Generic;

namespace FunctionsMapperCore
{
    public class GeneratorRule
    {
        public List<IValuesGenerator> Generators { get; }
        public List<IValuesFilter> Filters { get; }
        public Func<List<PotentialGeneratedValue>, int> GetMinNumGenerators { get; }
        public GeneratorRule(List<IValuesGenerator> generators, List<IValuesFilter> filters, Func<List<PotentialGeneratedValue>, int> getMinNumGeneratorsFunc)
        {
            Generators = generators;
            Filters = filters;
            GetMinNumGenerators = getMinNumGeneratorsFunc;
        }
    }
}
