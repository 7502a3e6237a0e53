using System;
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// A series of equity models for MDS
    /// </summary>
    public class EquityModelSeries : BaseEquityModelClass<EquityModelSeries>
    {
        private string csin;
        private Company company;
        private EquityModel latestEquityModel;
        private Uri equityModelsUri;
        private MdsRootListResultObject<EquityModel> equityModels;
        private readonly Lazy<MdsRootListResultObject<EquityModel>> lazyEquityModels;

        /// <summary>
        /// Initializes a new instance of the <see cref="EquityModelSeries"/> class.
        /// </summary>
        public EquityModelSeries()
        {
            // The Lazy runs FillEquityModels on the first read of EquityModels and caches what it
            // returns for every later read. By default Lazy also caches an exception thrown by the
            // factory.
            this.lazyEquityModels = new Lazy<MdsRootListResultObject<EquityModel>>(this.FillEquityModels);
        }

        /// <summary>
        /// Gets or sets the CSIN of the series
        /// </summary>
        [JsonProperty("csin")]
        public string Csin
        {
            // The key passed to SafeReturn is the private field name ("csin"), not the JSON name.
            // Every getter in these classes follows this pattern, so a renamed field needs its key
            // string updated too.
            get { return (string) this.SafeReturn("csin", false); }
            set { this.csin = value; }
        }

        /// <summary>
        /// Gets or sets the company of the series
        /// </summary>
        [JsonProperty("company")] 
        public Company Company
        {
            get { return (Company) this.SafeReturn("company", false); }
            set { this.company = value; }
        }

        /// <summary>
        /// Gets or sets the latest equity model of the series.
        /// </summary>
        [JsonProperty("latest_equity_model")] 
        public EquityModel LatestEquityModel
        {
            // The key is "latestEquityModel", the field name, not "latest_equity_model".
            get { return (EquityModel)this.SafeReturn("latestEquityModel", false); }
            set { this.latestEquityModel = value; }
        }

        /// <summary>
        /// Gets or sets the URI where all equity models of the series can be found
        /// </summary>
        [JsonProperty("equity_models")]
        public Uri EquityModelsUri
        {
            get { return (Uri) this.SafeReturn("equityModelsUri", false); }
            set { this.equityModelsUri = value; }
        }


        /// <summary>
        /// Gets or sets all equity models of the series
        /// </summary>
        public MdsRootListResultObject<EquityModel> EquityModels
        {
            get { return this.lazyEquityModels.Value; }
            set { this.equityModels = value; }
        }



        #region Get from URL's


        #region Equity Models

        /// <summary>
        /// The "equityModels" key matches the equityModels field name.
        /// </summary>
        private MdsRootListResultObject<EquityModel> FillEquityModels()
        {
            return this.GetFromUriAndReturn<MdsRootListResultObject<EquityModel>, EquityModel>("equityModels");
        }

        #endregion

        #endregion
    }
}
