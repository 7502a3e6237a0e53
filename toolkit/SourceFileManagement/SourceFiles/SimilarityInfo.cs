namespace SourceFileManagement.SourceFiles
{
    /// <summary>
    /// How similar the description of a matched source file value is to the model row's description.
    /// </summary>
    public class SimilarityInfo
    {
        /// <summary>
        /// Stores the three results as given. No range checks are made on the averages or ratios.
        /// </summary>
        public SimilarityInfo(double averageLabelSimilarity, double orderingSimilarityRatio, bool labelsAreSimilar)
        {
            AverageLabelSimilarity = averageLabelSimilarity;
            OrderingSimilarityRatio = orderingSimilarityRatio;
            LabelsAreSimilar = labelsAreSimilar;
        }

        public double AverageLabelSimilarity { get; }
        public double OrderingSimilarityRatio { get; }
        public bool LabelsAreSimilar { get; }
    }
}
