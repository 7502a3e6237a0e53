using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceFileManagement.Helpers
{
    public static class ListSimilarityComparer
    {
        /// <summary>
        /// Scores every pair (list1.Count × list2.Count calls), then claims pairs greedily by
        /// descending score, using each index once. With (0,0)=5, (0,1)=9, (1,1)=7, only 0↔1 is
        /// paired. The stable sort breaks ties by lower list1 index, then lower list2 index.
        /// </summary>
        public static ListSimilarityResult<T> GetSimilarityWithoutOrder<T>(List<T> list1, List<T> list2, Func<T, T, (bool isAMatch, int score)> itemSimilarityComparer, Func<T, bool> attemptMatchExclusionForUnmatchedItem = null)
        {
            // We create a list of tuples where item1 = the similarity score, item2 = the list1 index, and item3 = the list2 index.
            // We can then sort by the tuple's item 1 descending, and create pairs of list indices from the matching sorted list
            // We do this instead of nesting Lists (e.g. using <int>List<List<int>>, because this doesn't seem to work and returns a compiler error so we use tuples instead.
            var similarities = new List<(int score, bool isAMatch, int list1Index, int list2Index)>();
            // for each item in list 1 (first loop) compare to each item in List 2 (second loop)
            for (int i = 0; i < list1.Count; i++)
            {
                for (int j = 0; j < list2.Count; j++)
                {
                    var (isAMatch, similarityScore) = itemSimilarityComparer(list1[i], list2[j]);
                    similarities.Add((similarityScore, isAMatch, i, j));
                }
            }
            // Remove non matches, and order by similarity descending
            similarities = similarities.Where(s => s.isAMatch).OrderByDescending(s => s.score).ToList();
            // Assign match pairs
            var list1MatchedItemsIndexes = new HashSet<int>();
            var list2MatchedItemsIndexes = new HashSet<int>();
            foreach (var similarity in similarities)
            {
                // A pair is taken only if neither index is already used, so the matched sets
                // always have equal size.
                if (!list1MatchedItemsIndexes.Contains(similarity.list1Index) && !list2MatchedItemsIndexes.Contains(similarity.list2Index))
                {
                    list1MatchedItemsIndexes.Add(similarity.list1Index);
                    list2MatchedItemsIndexes.Add(similarity.list2Index);
                }
            }

            var extraListsMatchedItemsIndexes = new HashSet<int>();
            var targetListsMatchedItemsIndexes = new HashSet<int>();
            // The optional predicate is asked once per unmatched item in each list. Items it
            // accepts count toward similarity but stay out of the matched sets.
            if(attemptMatchExclusionForUnmatchedItem != null)
            {
                var list1UnmatchedItemsIndexes = new HashSet<int>(Enumerable.Range(0, list1.Count).Except(list1MatchedItemsIndexes));
                var list2UnmatchedItemsIndexes = new HashSet<int>(Enumerable.Range(0, list2.Count).Except(list2MatchedItemsIndexes));
                foreach (var index in list1UnmatchedItemsIndexes)
                {
                    if (attemptMatchExclusionForUnmatchedItem(list1[index]))
                    {
                        extraListsMatchedItemsIndexes.Add(index);
                    }
                }
                foreach (var index in list2UnmatchedItemsIndexes)
                {
                    if (attemptMatchExclusionForUnmatchedItem(list2[index]))
                    {
                        targetListsMatchedItemsIndexes.Add(index);
                    }
                }
            }

            return new ListSimilarityResult<T>(list1, list2, list1MatchedItemsIndexes, list2MatchedItemsIndexes, extraListsMatchedItemsIndexes, targetListsMatchedItemsIndexes);
        }
    }

    public class ListSimilarityResult<T>
    {
        public List<T> List1 { get; }
        public List<T> List2 { get; }
        public HashSet<int> List1MatchedItemsIndexes { get; }
        public HashSet<int> List2MatchedItemIndexes { get; }
        public HashSet<int> List1ItemsExcludedFromMatching { get; }
        public HashSet<int> List2ItemsExcludedFromMatching { get; }
        public double List1ToList2Similarity { get; private set; }
        public double List2ToList1Similarity { get; private set; }
        public double GeneralSimilarity { get; private set; }

        public ListSimilarityResult(List<T> list1, List<T> list2, HashSet<int> list1MatchedItemsIndexes
            , HashSet<int> list2MatchedItemIndexes
            , HashSet<int> list1ItemsExcludedFromMatching
            , HashSet<int> list2ItemsExcludedFromMatching)
        {
            List1 = list1;
            List2 = list2;
            List1MatchedItemsIndexes = list1MatchedItemsIndexes;
            List2MatchedItemIndexes = list2MatchedItemIndexes;
            List1ItemsExcludedFromMatching = list1ItemsExcludedFromMatching;
            List2ItemsExcludedFromMatching = list2ItemsExcludedFromMatching;

            CalculatedSimilarities();
        }

        /// <summary>
        /// An empty list scores 1. With list1 of 4 (2 matched, 1 excluded) and list2 of 2 (both
        /// matched), the ratios are 0.75 and 1.0. GeneralSimilarity is (3+2)/6 ≈ 0.833, weighting
        /// each item equally rather than averaging the two ratios.
        /// </summary>
        private void CalculatedSimilarities()
        {
            // Similarity is calculated as the average of
            //    the ratio of extra list elements matched to total extra list elements
            //    the ratio of target list elements matched to total target list elements

            List1ToList2Similarity = List1.Any() ? (double)(List1MatchedItemsIndexes.Count + List1ItemsExcludedFromMatching.Count) / (double)this.List1.Count : 1;
            List2ToList1Similarity = List2.Any() ? (double)(List2MatchedItemIndexes.Count + List2ItemsExcludedFromMatching.Count) / (double)this.List2.Count : 1;

            int combinedItemCount = this.List1.Count + this.List2.Count;
            GeneralSimilarity = combinedItemCount == 0 ? 1 : (double)(List1MatchedItemsIndexes.Count + List1ItemsExcludedFromMatching.Count + List2MatchedItemIndexes.Count + List2ItemsExcludedFromMatching.Count) / (double)combinedItemCount;
        }
    }
}
