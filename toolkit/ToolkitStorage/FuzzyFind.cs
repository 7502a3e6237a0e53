/*
 * Ranks models against a free-text query by adding a subsequence score on the model name to a
 * tiered score on the ticker, then keeps only models scoring at least 20, highest score first.
 * Find fans the scoring out with PLINQ, and each model is scored independently, so no state is
 * shared between threads. A name score rewards query characters found in order, especially in
 * consecutive runs, after a space or underscore, or at a lower-to-upper case change. Query
 * characters that never match cost nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolkitStorage
{
   public class FuzzyFind
   {
      /// <summary>
      /// The bar is on the combined score; a one-character ticker prefix (20) passes on its own.
      /// </summary>
      private const int MatchScoreThreshold = 20;

      /// <summary>
      /// Search the collection of models, finding ones that match the given query string
      /// </summary>
      public static IEnumerable<Model> Find(IEnumerable<Model> allModels, string query)
      {
         // Deferred: scoring runs when the result is enumerated, and OrderByDescending keeps the
         // output ordered even though scoring is parallel.
         return allModels.AsParallel()
            .Select(model => new { model, score = GetScore(model, query) })
            .Where(e => e.score >= MatchScoreThreshold)
            .OrderByDescending(e => e.score)
            .Select(e => e.model);
      }

      internal static int GetScore(Model model, string query)
      {
         var nameScore = GetStringScore(model.Name, query);
         var tickerScore = GetTickerScore(model.Ticker, query);
         return nameScore + tickerScore;
      }

      /// <summary>
      /// Naive match.
      /// </summary>
      private static int GetTickerScore(string ticker, string query)
      {
         /// direct match = complete string matched without exception; score = 200
         /// primary ticker match = for companies dual listing only, match to 'primary' ticker; score = 100
         /// partial match above threshold		
         /// no match

         if (ticker == null)
         {
            return 0;
         }

         // Tiers are checked from strongest to weakest and the first hit wins, so one ticker
         // contributes at most 200.
         if (ticker.Equals(query, StringComparison.OrdinalIgnoreCase))
         {
            return 200;
         }

         // Split and see if first section is an exact match.
         string[] splitTicker = ticker.Split(' ');
         // Split always yields at least one element; for ticker "ABC US" and query "abc" this tier
         // returns 100.
         if(splitTicker.Any() && splitTicker[0].Equals(query, StringComparison.OrdinalIgnoreCase))
         {
            return 100;
         }

         if (ticker.StartsWith(query, StringComparison.OrdinalIgnoreCase))
         {
            // 20 per query character, e.g. "AB" against "ABC US" gives 40; an empty query matches
            // here and scores 0.
            return 20 * query.Length;
         }

         return 0;
      }

      /// <summary>
      /// Scores how well the characters of the query match, in order, within the string to search.
      /// </summary>
      private static int GetStringScore(string stringToSearch, string query)
      {
         // Each match's score is held as pending in lastMatchedScore and added only when the next
         // query character matches or the loop ends. Example: name "Ab", query "ab": 'A' is
         // pending with 20 (start of string), 'b' commits it and pends 20 (second in a run), the
         // final step adds it, total 40.
         var score = 0;
         var searchCount = 0;
         var queryCount = query.Length;
         var stringToSearchCount = stringToSearch.Length;
         var stepsSinceLastMatch = 0;
         char? lastMatched = null;
         char? lastMatchedLower = null;
         int? indexLastMatched = null;
         int lastMatchedScore = 0;
         List<int> matchIndexList = new List<int>();

         var beginning = true;
         var shifted = false;
         for (int i = 0; i != stringToSearchCount; i++)
         {
            // Null once every query character has been matched, so later characters can only
            // extend the pending match.
            var qChar = searchCount != queryCount ? query[searchCount] : (char?)null;
            var ch = stringToSearch[i];
            var chLower = qChar.HasValue ? char.ToLower(qChar.Value) : (char?)null;
            var chLowerBase = char.ToLower(ch);
            var chUpperBase = char.ToUpper(ch);

            var matchesQuery = qChar != null && chLower == chLowerBase;
            // True when the current character repeats the pending one, letting a later occurrence
            // compete for the same query character.
            var matchesQueryCase = lastMatched != null && lastMatchedLower == chLowerBase;
            var newlyMatched = matchesQuery && (lastMatched != null);
            var alreadyMatched = lastMatched != null && chLower == lastMatchedLower;

            /// This block processes matches AFTER we check if the current char for string to search != query
            if ((newlyMatched || alreadyMatched) && indexLastMatched != null)
            {
               // Commit the pending match before handling the current character, so each query
               // character adds one score.
               score += lastMatchedScore;
               matchIndexList.Add(indexLastMatched.Value);
               lastMatched = null;
               lastMatchedLower = null;
               indexLastMatched = null;
               lastMatchedScore = 0;
            }

            // start of evaluating ensuing matches
            if (matchesQuery || matchesQueryCase)
            {
               int score2 = 0;
               if (searchCount == 0)
               {                 
                  // Applied once, on the first match: 0 at index 0, -3 at index 1, capped at -9
                  // from index 3 onward.
                  int matchStartBonus = Math.Max(i * -3, -9);
                  score += matchStartBonus;
               }

               // Despite its name, this counts the current run of consecutive matching characters,
               // reset to 0 by any non-match, so each further character in a run earns 20 more.
               if (stepsSinceLastMatch > 0)
               {	
                  score2 += 20 * stepsSinceLastMatch;
               }

               if (beginning)
               {
                  score2 += 20;
               }

               // Rewards an upper-case letter right after a lower-case one, a camel-case word
               // boundary.
               if (shifted && ch == chUpperBase && chLowerBase != chUpperBase)
               {
                  score2 += 10;
               }

               if (matchesQuery)
               {
                  searchCount++;
               }

               // A repeat that scores at least as high replaces the pending match; with "aab" and
               // query "ab" the second 'a' takes over, then 'b' scores 40, total 60.
               if (score2 >= lastMatchedScore)
               {
                  lastMatched = ch;
                  lastMatchedLower = char.ToLower(lastMatched.Value);
                  indexLastMatched = i;
                  lastMatchedScore = score2;
               }
               stepsSinceLastMatch++;
            }
            else
            {
               stepsSinceLastMatch = 0;
            }

            // Both flags describe the previous character on the next pass; beginning starts true,
            // so index 0 counts as a word start.
            shifted = ch == chLowerBase && chLowerBase != chUpperBase;
            beginning = ch == '_' || ch == ' ';
         }

         // Flush the last pending match, which no later character committed.
         if (lastMatched != null && indexLastMatched != null)
         {
            score += lastMatchedScore;
            matchIndexList.Add(indexLastMatched.Value);
         }

         return score;
      }
   }
}
