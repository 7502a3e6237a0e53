/*
 * Data shapes for a JSON exchange read and written with Newtonsoft.Json. ResponseData holds a text
 * fragment with its location, embedding and the numbers found in it, and each NumericalValue
 * carries a Details record. MatchedData and MatchedNumericalValue pair fragments and numbers from
 * three sources and keep a similarity score for each pairing, while SimilaritiesResponse and
 * Confidence hold scores. Only the classes with JsonProperty attributes map snake_case keys; the
 * others serialize under their C# member names.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
#nullable enable
namespace SourceFileManagement.SourceFiles
{
    /// <summary>
    /// Position and context of one number. The int members stay 0 when their key is absent from the
    /// JSON, so a real 0 can't be told apart from a missing value.
    /// </summary>
    public class Details
    {
        [JsonProperty("value_order")]
        public int ValueOrder { get; set; }

        [JsonProperty("xpath")]
        public string? Xpath { get; set; }

        [JsonProperty("start_index")]
        public int StartIndex { get; set; }

        [JsonProperty("end_index")]
        public int EndIndex { get; set; }

        [JsonProperty("trend")]
        public string? Trend { get; set; }

        [JsonProperty("entity_type")]
        public string? EntityType { get; set; }

        [JsonProperty("origin_sentence")]
        public string? OriginSentence { get; set; }

        [JsonProperty("sentence_index")]
        public int SentenceIndex { get; set; }

        [JsonProperty("context")]
        public string? Context { get; set; }

        [JsonProperty("context_embedding")]
        public List<double>? ContextEmbedding { get; set; }

        [JsonProperty("subjects")]
        public List<string>? Subjects { get; set; }
        
    }

    /// <summary>
    /// Value is nullable, so a JSON null or absent value deserializes as null while RawValue still
    /// keeps the text.
    /// </summary>
    public class NumericalValue
    {
        [JsonProperty("value")]
        public double? Value { get; set; }

        [JsonProperty("raw_value")]
        public string? RawValue { get; set; }

        [JsonProperty("details")]
        public Details? Details { get; set; }
    }

    public class ResponseData
    {
        [JsonProperty("sentences")]
        public string? Sentences { get; set; }

        [JsonProperty("xpath")]
        public string? Xpath { get; set; }

        [JsonProperty("start_idx")]
        public int StartIdx { get; set; }

        [JsonProperty("end_idx")]
        public int EndIdx { get; set; }

        [JsonProperty("numerical_values")]
        public List<NumericalValue>? NumericalValues { get; set; }

        [JsonProperty("sentence_embedding")]
        public List<double>? SentenceEmbedding { get; set; }
        [JsonProperty("raw_html")]
        public string? RawHTML { get; set; }
    }

    public class MatchedData
    {
        public ResponseData? RelevantData { get; set; }
        public ResponseData? RelativeData { get; set; }
        public ResponseData? PreviousRelativeData { get; set; }
        public double SentenceSimilarityScoreRelative { get; set; }
        public double SentenceSimilarityScorePreviousRelative { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add pairs without a null check.
        /// </summary>
        public List<MatchedNumericalValue> MatchedNumericalValues { get; set; } = new List<MatchedNumericalValue>();
        
    }

    public class MatchedNumericalValue
    {
        public NumericalValue? RelevantValue { get; set; }
        public NumericalValue? RelativeValue { get; set; }
        public NumericalValue? PreviousRelativeValue { get; set; }
        public double ContextSimilarityScoreRelative { get; set; }
        public double ContextSimilarityScorePreviousRelative { get; set; }
    }

    /// <summary>
    /// Has no JsonProperty attribute, so the JSON key is matched to the name Similarities, which
    /// Newtonsoft does without regard to case.
    /// </summary>
    public class SimilaritiesResponse
    {
        public List<double>? Similarities { get; set; }
    }

    public class Confidence
    {
        public double AverageSentenceSimilarity { get; set; }
        public double SentenceSimilarityWithColumnADescription { get; set; }
        public double AverageContextSimilarity { get; set; }
        public double OrderSimilarity { get; set; }
        public double SubjectOrderSimilarity { get; set; }
        public double WeightedConfidence { get; set; }
    }
}
