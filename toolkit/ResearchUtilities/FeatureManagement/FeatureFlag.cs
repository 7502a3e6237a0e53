/*
 * Declares the known feature flags as static properties, each wrapping the string key that a
 * feature manager looks up. Each getter builds a new FeatureFlag on every access, so two reads of
 * the same flag are different objects. Compare flags through Value, as
 * HardcodeCheckerTesterFeatureManager does, and never by reference. Value is init-only, so a
 * flag's key is fixed once the object is created.
 */
namespace ResearchUtilities.FeatureManagement;

public class FeatureFlag
{
    /// <summary>
    /// This is the key matched against enabled flag names. HardcodeCheckerTesterFeatureManager
    /// matches exactly and case-sensitively, so the spelling, separators and case here must equal
    /// the stored names.
    /// </summary>
    public string Value { get; init; }

    /// <summary>
    /// Renaming a property leaves lookups unchanged as long as the Value string stays the same;
    /// changing the string points the property at a different flag.
    /// </summary>
    public static FeatureFlag EnableGuidanceAnalysisSection => new FeatureFlag { Value = "enable_guidance_analysis_section" };

    public static FeatureFlag EnableGuidanceAnalysisToolOnQhfyAndHfyModels => new FeatureFlag { Value = "enable_guidance_analysis_tool_on_qhfy_and_hfy_models" };

    // keeping the original name of the FF to preserve past context
    public static FeatureFlag EnableSharerPurchaseTool => new FeatureFlag { Value = "enable_share_repurchase_tool" };
    
    public static FeatureFlag RunUpdatedNonGaapTemplateAdder => new FeatureFlag { Value = "run_updated_non_gaap_template_adder" };
    
    public static FeatureFlag EnableModelUnitsCheck => new FeatureFlag { Value = "enable_model_units_check" };

    public static FeatureFlag EnableExtremeCommentDimensionCheck => new FeatureFlag { Value = "enable_extreme_comment_dimension_check" };

    public static FeatureFlag EnableCachedDefaultUnitStrings => new FeatureFlag { Value = "enable_cached_default_unit_strings" };

    public static FeatureFlag EnableScaPlusTool => new FeatureFlag { Value = "enable_sca_plus_tool" };

    public static FeatureFlag EnableUserToReplaceYmlFilesInTools => new FeatureFlag { Value = "enable_user_replace_yml_files_tools" };
    public static FeatureFlag HardcoderDevelopment => new FeatureFlag { Value = "hardcoder_development" };
    
    public static FeatureFlag ShowPrototypeShortcuts => new FeatureFlag { Value = "show_prototype_shortcuts" };
    
    public static FeatureFlag EnforceReviewMetadata => new FeatureFlag { Value = "enforce_review_metadata" };
    
    public static FeatureFlag MppNewBuildUpload => new FeatureFlag { Value = "mpp_new_build_upload" };

    public static FeatureFlag DisableHtmlSourceFile => new FeatureFlag { Value = "disable_html_source_file" };
    
    public static FeatureFlag OnlyUseHtmlSourceFilesForUsModels => new FeatureFlag { Value = "only_use_html_source_files_for_us_models" };

    public static FeatureFlag SourceFileAttributionTableByTable => new FeatureFlag { Value = "source_file_attribution_table_by_table" };

    public static FeatureFlag DisableHistoricalPricesUpdate => new FeatureFlag { Value = "disable_historical_prices_update" };
    /// <summary>
    /// The key here differs from the property name, and only the key reaches the feature manager.
    /// </summary>
    public static FeatureFlag EnableLoggingOfConfiguration => new FeatureFlag { Value = "enable_logging_secure_configuration" };
    public static FeatureFlag EnableMetadataInsertion => new FeatureFlag { Value = "enable_metadata_insertion" };

    public static FeatureFlag ModelImprovementTools => new FeatureFlag { Value = "model_improvement_tools" };

    public static FeatureFlag FunctionsMapper => new FeatureFlag { Value = "functions_mapper" };

    public static FeatureFlag TemplateUpgradePreRelease => new FeatureFlag { Value = "template_upgrade_prerelease" };

    public static FeatureFlag SourceFileAttributionCalculatedCells => new FeatureFlag { Value = "source_file_attribution_calculated_cells" };

    public static FeatureFlag DisableMandatoryHardcodeChecking => new FeatureFlag { Value = "disable_mandatory_hardcode_checking" };
    
    public static FeatureFlag EnableTemplatesUploader => new FeatureFlag { Value = "enable_templates_uploader" };
    
    public static FeatureFlag EnableModelStatusReport => new FeatureFlag { Value = "enable_model_status_report" };
    
    public static FeatureFlag AllowInTextValueGeneration => new FeatureFlag { Value = "allow_in_text_value_generation" };

    /// <summary>
    /// These three keys are independent flags; nothing in this class makes enabling one affect the
    /// others.
    /// </summary>
    public static FeatureFlag SendSfaToS3 => new FeatureFlag { Value = "send_sfa_s3" };
    
    public static FeatureFlag DontSendSfaToWqa => new FeatureFlag { Value = "dont_send_sfa_wqa" };

    public static FeatureFlag FetchSfaS3InsteadOfWqa => new FeatureFlag { Value = "fetch_sfa_s3_instead_of_wqa" };
    
    /// <summary>
    /// The property name spells the version as TLS1_2, but managers see only the lower-case,
    /// underscored key.
    /// </summary>
    public static FeatureFlag EnableTLS1_2AndAbove => new FeatureFlag {Value = "enable_tls_1_2_and_above"};
    
    /// <summary>
    /// This key uses hyphens where the other keys use underscores. Exact matching treats it as a
    /// different string from an underscored spelling.
    /// </summary>
    public static FeatureFlag EnableNonTraditionalTimeSeriesWrapper => new FeatureFlag {Value = "enable-non-traditional-time-series-wrapper"};
}
