/*
 * Defines the Newtonsoft.Json shapes that GraphQL response bodies are deserialized into. Query and
 * Mutation are the root shapes, with one property per top-level field, and nested classes are
 * filled only as deep as a request selects them, so unselected members keep their defaults. Paged
 * lists follow the connection layout: edges, each holding a cursor and a node, plus a PageInfo.
 * Enums are read from JSON strings by member name. The two input classes turn themselves into
 * sparse dictionaries through reflection before they are sent.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using Newtonsoft.Json;

namespace ResearchUtilities.WebPortal.Constructs
{
    /// <summary>
    /// A class to contain all types that will be returned by the graphql API. The inner types are pretty self-explanatory.
    /// </summary>
    public class GraphqlTypes
    {
        /// <summary>
        /// Payload of the acceptUserAgreement mutation field. Because success is a plain bool, a
        /// response that leaves the field out reads as false, not null.
        /// </summary>
        public class AcceptUserAgreement
        {
            [JsonProperty("success")]
            public bool success { get; set; }
        }

        /// <summary>
        /// Inside GraphqlTypes this name hides System.Action, which is in scope through the using
        /// directive, so code here that needs the delegate type must spell out System.Action.
        /// </summary>
        public class Action
        {
            [JsonProperty("link")]
            public string link { get; set; }

            [JsonProperty("text")]
            public string text { get; set; }

            /// <summary>
            /// Read from a JSON string matched to an ActionType member name. A string that matches
            /// no member makes Newtonsoft throw while reading the enclosing object.
            /// </summary>
            [JsonProperty("type")]
            public ActionType type { get; set; }
        }

        /// <summary>
        /// Members must match the names sent by the server exactly. Adding a server value without a
        /// matching member here breaks deserialization of any Action that carries it.
        /// </summary>
        public enum ActionType
        {
            EXTERNAL_LINK,
            INTERNAL_LINK,
        }

        /// <summary>
        /// Listing shape for an existing token. Unlike CreateApiToken, it has no field for the
        /// token string itself.
        /// </summary>
        public class ApiToken
        {
            [JsonProperty("created")]
            public DateTime? created { get; set; }

            [JsonProperty("description")]
            public string description { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("user")]
            public User user { get; set; }
        }

        /// <summary>
        /// Login result. retryAfter is int? so an absent value stays null instead of reading as 0,
        /// and token is null whenever the response carries none.
        /// </summary>
        public class Authenticate
        {
            [JsonProperty("retryAfter")]
            public int? retryAfter { get; set; }

            [JsonProperty("state")]
            public AuthState state { get; set; }

            [JsonProperty("stateExplanation")]
            public string stateExplanation { get; set; }

            [JsonProperty("token")]
            public string token { get; set; }
        }

        /// <summary>
        /// A missing state field leaves Authenticate.state at the member with value 0, which is
        /// BAD_CREDENTIALS. Reordering these members changes that fallback.
        /// </summary>
        public enum AuthState
        {
            BAD_CREDENTIALS,
            BAD_MFA_CODE,
            MFA_CODE_REQUIRED,
            SUCCESS,
            THROTTLED,
            USER_NOT_SET_UP,
        }

        /// <summary>
        /// parentId and linkedFileIds hold ids as plain strings rather than nested objects, so
        /// relating categories to each other or to files needs a lookup by id.
        /// </summary>
        public class Category
        {
            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("linkedFileIds")]
            public List<string> linkedFileIds { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }

            [JsonProperty("parentId")]
            public string parentId { get; set; }            
        }

        /// <summary>
        /// updated is kept as a raw string here, while most other shapes use DateTime?, so no date
        /// parsing happens for companies. watchListed is a plain bool, so a missing field reads as
        /// false.
        /// </summary>
        public class Company
        {
            [JsonProperty("folderId")]
            public string folderId { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }

            [JsonProperty("period")]
            public string period { get; set; }

            [JsonProperty("ticker")]
            public string ticker { get; set; }

            [JsonProperty("updateType")]
            public string updateType { get; set; }

            [JsonProperty("updated")]
            public string updated { get; set; }

            [JsonProperty("watchListed")]
            public bool watchListed { get; set; }
        }

        /// <summary>
        /// The only shape in this class with a token string next to an id. ApiToken returns the id
        /// but not the token.
        /// </summary>
        public class CreateApiToken
        {
            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("token")]
            public string token { get; set; }
        }

        public class CreatePlaceholderRequest
        {
            [JsonProperty("success")]
            public bool success { get; set; }
        }

        /// <summary>
        /// Wraps a ShortUrl object instead of returning its fields directly, so callers read
        /// createShortUrl.shortUrl.shortUrl for the short link string.
        /// </summary>
        public class CreateShortUrl
        {
            [JsonProperty("shortUrl")]
            public ShortUrl shortUrl { get; set; }
        }

        public class CreateSupportRequest
        {
            [JsonProperty("success")]
            public bool success { get; set; }
        }

        /// <summary>
        /// Deletion payloads return only the id of the removed item.
        /// </summary>
        public class DeleteApiToken
        {
            [JsonProperty("id")]
            public string id { get; set; }
        }

        public class DeleteResourceFile
        {
            [JsonProperty("id")]
            public string id { get; set; }
        }

        public class DisableMfa
        {
            [JsonProperty("success")]
            public bool success { get; set; }
        }

        /// <summary>
        /// EmailSettings and User refer to each other through user and emailSettings. The type
        /// graph is therefore cyclic, and the depth of real data is set by the query selection.
        /// </summary>
        public class EmailSettings
        {
            [JsonProperty("emailRecentDownloadUpdate")]
            public bool emailRecentDownloadUpdate { get; set; }

            [JsonProperty("ipoSubscriptions")]
            public IpoSubscriptions ipoSubscriptions { get; set; }

            [JsonProperty("user")]
            public User user { get; set; }
        }

        /// <summary>
        /// Appears under the Mutation key enableMfa even though the class name differs.
        /// </summary>
        public class EnableMeMfa
        {
            [JsonProperty("user")]
            public User user { get; set; }
        }

        /// <summary>
        /// Folder is recursive: ancestorFolders, parentFolder and the nodes inside items can hold
        /// further Folder objects, each filled only as far as the query nests.
        /// </summary>
        public class Folder
        {
            [JsonProperty("ancestorFolders")]
            public List<Folder> ancestorFolders { get; set; }

            [JsonProperty("created")]
            public DateTime? created { get; set; }

            [JsonProperty("folderTags")]
            public List<string> folderTags { get; set; }

            /// <summary>
            /// A non-nullable enum: a missing icon falls back to the first IconKind member,
            /// DOCUMENT.
            /// </summary>
            [JsonProperty("icon")]
            public IconKind icon { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("isDeleted")]
            public bool isDeleted { get; set; }

            /// <summary>
            /// Plain int, so a missing count reads as 0, the same value as an empty folder.
            /// </summary>
            [JsonProperty("itemCountRecursive")]
            public int itemCountRecursive { get; set; }

            /// <summary>
            /// Only one page of children arrives per request. The pageInfo inside tells whether
            /// more pages exist.
            /// </summary>
            [JsonProperty("items")]
            public FolderItemConnection items { get; set; }

            [JsonProperty("mePermissions")]
            public List<string> mePermissions { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }

            [JsonProperty("parentFolder")]
            public Folder parentFolder { get; set; }

            [JsonProperty("path")]
            public string path { get; set; }

            [JsonProperty("placeholderCount")]
            public int placeholderCount { get; set; }

            [JsonProperty("resourceCount")]
            public int resourceCount { get; set; }

            [JsonProperty("slug")]
            public string slug { get; set; }

            [JsonProperty("updated")]
            public DateTime? updated { get; set; }
        }

        /// <summary>
        /// Connection shape: each entry of edges pairs a Folder with its cursor, and pageInfo
        /// carries the start and end cursors and whether further pages exist in either direction.
        /// </summary>
        public class FolderConnection
        {
            [JsonProperty("edges")]
            public List<FolderEdge> edges { get; set; }

            [JsonProperty("pageInfo")]
            public PageInfo pageInfo { get; set; }
        }

        public class FolderEdge
        {
            [JsonProperty("cursor")]
            public string cursor { get; set; }

            [JsonProperty("node")]
            public Folder node { get; set; }
        }

        /// <summary>
        /// Same connection layout as FolderConnection, but the nodes are FolderItem values.
        /// </summary>
        public class FolderItemConnection
        {
            [JsonProperty("edges")]
            public List<FolderItemEdge> edges { get; set; }

            [JsonProperty("pageInfo")]
            public PageInfo pageInfo { get; set; }
        }

        public class FolderItemEdge
        {
            [JsonProperty("cursor")]
            public string cursor { get; set; }

            [JsonProperty("node")]
            public FolderItem node { get; set; }
        }

        public enum FolderItemOrdering
        {
            NAME,
            UPDATED,
        }

        public class Group
        {
            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }
        }

        /// <summary>
        /// Output shape of one IPO folder subscription. IpoSubscriptionFolderInput is the matching
        /// shape used for sending.
        /// </summary>
        public class IpoSubscriptionFolder
        {
            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("isChecked")]
            public bool isChecked { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }

            [JsonProperty("sector")]
            public string sector { get; set; }
        }

        /// <summary>
        /// Input counterpart of IpoSubscriptionFolder. It has no JsonProperty names because it is
        /// sent through GetInputObject, whose dictionary keys are the C# property names.
        /// </summary>
        public class IpoSubscriptionFolderInput
        {
            /// <summary>
            /// JsonRequired is read by GetInputObject as a marker that the property is always
            /// written, whatever its value.
            /// </summary>
            [JsonRequired]
            public string id { get; set; }

            [JsonRequired]
            public bool isChecked { get; set; }

            /// <summary>
            /// Optional: when this is null, GetInputObject leaves the key out, because null equals
            /// the default for a reference type.
            /// </summary>
            public string name { get; set; }

            public string sector { get; set; }

            /// <summary>
            /// Builds a sparse object of the properties to send. Required properties are always
            /// added, and any other property is added when its value differs from its type's
            /// default. For example, id "f1", isChecked true, name null and sector "Tech" give the
            /// keys id, isChecked and sector, with no name key.
            /// </summary>
            public object GetInputObject()
            {
                // An ExpandoObject is used through IDictionary so keys can be added by name at run
                // time, and the result still serializes as an ordinary JSON object.
                IDictionary<string, object> exclusions = new ExpandoObject();

                // Every public instance property is scanned, so a property added to this class
                // later is picked up here without further changes.
                PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (PropertyInfo propertyInfo in properties)
                {
                    object propertyValue = propertyInfo.GetValue(this);
                    // The default is computed per property: a value type gets a fresh instance
                    // (false for bool), and a reference type such as string gets null.
                    object defaultValue = propertyInfo.PropertyType.IsValueType ? Activator.CreateInstance(propertyInfo.PropertyType) : null;
                    // we include it if it has the required attribute, otherwise we leave whatever defaulted in
                    if (propertyInfo.GetCustomAttributes(typeof(JsonRequiredAttribute), false).Length > 0 ||
                        propertyValue != defaultValue)
                    {
                        // The key is the C# property name, for example isChecked. Attributes do
                        // not carry over into the dictionary, so JsonRequired no longer applies
                        // once it is serialized.
                        exclusions[propertyInfo.Name] = propertyValue;
                    }
                }
                // The caller receives object. It is typed as object but is the ExpandoObject built
                // above, ready to be passed as a variables value.
                return exclusions;
            }
        }

        /// <summary>
        /// Input shape for updating IPO subscriptions. Both properties are marked JsonRequired, so
        /// GetInputObject always writes both keys.
        /// </summary>
        public class IpoSubscriptionInput
        {
            [JsonRequired]
            public bool allFolders { get; set; }

            /// <summary>
            /// The folder entries are stored in the output dictionary as the objects themselves.
            /// Their own GetInputObject is not called, so they serialize with all their properties,
            /// null ones included.
            /// </summary>
            [JsonRequired]
            public List<IpoSubscriptionFolderInput> folders { get; set; }

            /// <summary>
            /// Same reflection routine as in IpoSubscriptionFolderInput. With both properties
            /// required, the result is always {allFolders, folders}, even when folders is null.
            /// </summary>
            public object GetInputObject()
            {
                IDictionary<string, object> exclusions = new ExpandoObject();

                PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (PropertyInfo propertyInfo in properties)
                {
                    object propertyValue = propertyInfo.GetValue(this);
                    object defaultValue = propertyInfo.PropertyType.IsValueType ? Activator.CreateInstance(propertyInfo.PropertyType) : null;
                    // we include it if it has the required attribute, otherwise we leave whatever defaulted in
                    if (propertyInfo.GetCustomAttributes(typeof(JsonRequiredAttribute), false).Length > 0 ||
                        propertyValue != defaultValue)
                    {
                        exclusions[propertyInfo.Name] = propertyValue;
                    }
                }
                return exclusions;
            }
        }

        /// <summary>
        /// Output form of the subscription settings, nested under EmailSettings.ipoSubscriptions.
        /// </summary>
        public class IpoSubscriptions
        {
            [JsonProperty("allFolders")]
            public bool allFolders { get; set; }

            [JsonProperty("folders")]
            public List<IpoSubscriptionFolder> folders { get; set; }
        }

        public enum RequestKind
        {
            ADD_SEATS,
            MODEL_REQUEST,
            MODEL_UPDATE,
            OTHER,
        }

        public enum ThemeKind
        {
            LANVORA,
            CLASSIC,
            LIGHT,
        }

        public enum PeriodOrderKind
        {
            ANNUAL_GROUPED,
            CHRONOLOGICAL,
        }

        /// <summary>
        /// NULL is an ordinary member that is read from the JSON string "NULL". It is not a C#
        /// null, and it is also the fallback when driversWorksheets is missing from a response.
        /// </summary>
        public enum DriversWorksheetsKind
        {
            NULL,
            STANDARD_FCF,
        }

        /// <summary>
        /// models holds every model in the series. latestModel and modelByVersion are single
        /// Resource values selected by the server.
        /// </summary>
        public class ModelSeries
        {
            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("latestModel")]
            public Resource latestModel { get; set; }

            [JsonProperty("modelByVersion")]
            public Resource modelByVersion { get; set; }

            [JsonProperty("models")]
            public List<Resource> models { get; set; }
        }

        /// <summary>
        /// Root shape for mutation responses. Only the field named in the request is filled, and
        /// every other property stays null.
        /// </summary>
        public class Mutation
        {
            [JsonProperty("acceptUserAgreement")]
            public AcceptUserAgreement acceptUserAgreement { get; set; }

            [JsonProperty("authenticate")]
            public Authenticate authenticate { get; set; }

            [JsonProperty("createApiToken")]
            public CreateApiToken createApiToken { get; set; }

            [JsonProperty("createPlaceholderRequest")]
            public CreatePlaceholderRequest createPlaceholderRequest { get; set; }

            [JsonProperty("createShortUrl")]
            public CreateShortUrl createShortUrl { get; set; }

            [JsonProperty("createSupportRequest")]
            public CreateSupportRequest createSupportRequest { get; set; }

            [JsonProperty("deleteApiToken")]
            public DeleteApiToken deleteApiToken { get; set; }

            [JsonProperty("deleteResourceFile")]
            public DeleteResourceFile deleteResourceFile { get; set; }

            [JsonProperty("disableMfa")]
            public DisableMfa disableMfa { get; set; }

            [JsonProperty("enableMfa")]
            public EnableMeMfa enableMfa { get; set; }

            [JsonProperty("toggleWatchListItem")]
            public ToggleWatchListItem toggleWatchListItem { get; set; }

            [JsonProperty("updateEmailSettings")]
            public UpdateEmailSettings updateEmailSettings { get; set; }

            [JsonProperty("updateMfaBackupTokens")]
            public UpdateMeMfaBackupTokens updateMfaBackupTokens { get; set; }

            [JsonProperty("updatePassword")]
            public UpdateMePassword updatePassword { get; set; }

            [JsonProperty("updateVariantPreference")]
            public UpdateVariantPreference updateVariantPreference { get; set; }

            [JsonProperty("updateWatchList")]
            public UpdateWatchList updateWatchList { get; set; }
        }

        /// <summary>
        /// endCursor and startCursor are the cursors of the last and first edges on the page.
        /// hasNextPage and hasPreviousPage are plain bools, so they read as false when not
        /// selected.
        /// </summary>
        public class PageInfo
        {
            [JsonProperty("endCursor")]
            public string endCursor { get; set; }

            [JsonProperty("hasNextPage")]
            public bool hasNextPage { get; set; }

            [JsonProperty("hasPreviousPage")]
            public bool hasPreviousPage { get; set; }

            [JsonProperty("startCursor")]
            public string startCursor { get; set; }
        }

        /// <summary>
        /// Holds folder, name and dates but no download URL, unlike Resource.
        /// </summary>
        public class Placeholder
        {
            [JsonProperty("created")]
            public DateTime? created { get; set; }

            [JsonProperty("folder")]
            public Folder folder { get; set; }

            [JsonProperty("icon")]
            public IconKind icon { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }

            [JsonProperty("slug")]
            public string slug { get; set; }

            [JsonProperty("updated")]
            public DateTime? updated { get; set; }
        }

        public class Promo
        {
            [JsonProperty("action")]
            public Action action { get; set; }

            [JsonProperty("description")]
            public string description { get; set; }

            [JsonProperty("imageAltText")]
            public string imageAltText { get; set; }

            [JsonProperty("imageUrl")]
            public string imageUrl { get; set; }

            [JsonProperty("title")]
            public string title { get; set; }
        }

        /// <summary>
        /// Root shape for query responses. A request fills only the fields it selects and the rest
        /// stay null, so callers must read the property that matches their query.
        /// </summary>
        public class Query
        {
            [JsonProperty("categoryList")]
            public List<Category> categoryList { get; set; }

            [JsonProperty("companiesList")]
            public List<Company> companiesList { get; set; }

            [JsonProperty("file")]
            public Resource file { get; set; }

            [JsonProperty("fileByFilename")]
            public Resource fileByFilename { get; set; }

            [JsonProperty("filesByFolderRecursive")]
            public ResourceConnection filesByFolderRecursive { get; set; }

            [JsonProperty("folder")]
            public Folder folder { get; set; }

            [JsonProperty("folderByPath")]
            public Folder folderByPath { get; set; }

            [JsonProperty("folderItem")]
            public FolderItem folderItem { get; set; }

            [JsonProperty("folderTree")]
            public FolderConnection folderTree { get; set; }

            [JsonProperty("groups")]
            public List<Group> groups { get; set; }

            [JsonProperty("me")]
            public User me { get; set; }

            /// <summary>
            /// Reading this property raises an Obsolete compiler warning. The message points
            /// callers to a separate endpoint for modelSeries.
            /// </summary>
            [Obsolete("Use the modelSeries query at the /model-workbooks endpoint")]
            [JsonProperty("modelSeries")]
            public ModelSeries modelSeries { get; set; }

            [JsonProperty("myApiTokens")]
            public List<ApiToken> myApiTokens { get; set; }

            [JsonProperty("myMfaBackupTokens")]
            public List<string> myMfaBackupTokens { get; set; }

            [JsonProperty("myMfaSetupUrl")]
            public string myMfaSetupUrl { get; set; }

            [JsonProperty("myShortUrls")]
            public List<ShortUrl> myShortUrls { get; set; }

            [JsonProperty("promos")]
            public List<Promo> promos { get; set; }

            [JsonProperty("resourceByPathAndSlug")]
            public Resource resourceByPathAndSlug { get; set; }

            [JsonProperty("resourceDisplays")]
            public List<ResourceDisplay> resourceDisplays { get; set; }

            [JsonProperty("resourceFiles")]
            public List<Resource> resourceFiles { get; set; }

            [JsonProperty("search")]
            public SearchItemConnection search { get; set; }

            [JsonProperty("userSetup")]
            public UserSetup userSetup { get; set; }

            [JsonProperty("users")]
            public List<User> users { get; set; }

            [JsonProperty("usersWatching")]
            public List<User> usersWatching { get; set; }
        }

        public enum ResourceKind
        {
            MODEL,
            OTHER,
        }

        /// <summary>
        /// Implements Node through its id property, which carries the same JSON name as the
        /// interface member.
        /// </summary>
        public class Resource : Node
        {
            [JsonProperty("allVersions")]
            public ResourceVersionConnection allVersions { get; set; }

            [JsonProperty("created")]
            public DateTime? created { get; set; }

            [JsonProperty("downloadUrl")]
            public string downloadUrl { get; set; }

            /// <summary>
            /// FileTypeKind? so a null or missing fileType stays null instead of falling back to
            /// the first member. kind, by contrast, is non-nullable and falls back to MODEL.
            /// </summary>
            [JsonProperty("fileType")]
            public FileTypeKind? fileType { get; set; }

            [JsonProperty("folder")]
            public Folder folder { get; set; }

            [JsonProperty("icon")]
            public IconKind icon { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            /// <summary>
            /// bool? here keeps null apart from false. variantsExpected is a plain bool and reads
            /// as false when absent.
            /// </summary>
            [JsonProperty("isCustom")]
            public bool? isCustom { get; set; }

            [JsonProperty("kind")]
            public ResourceKind kind { get; set; }

            [JsonProperty("modelSeries")]
            public ModelSeries modelSeries { get; set; }

            [JsonProperty("mostRecentQuarter")]
            public string mostRecentQuarter { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }

            [JsonProperty("seriesId")]
            public string seriesId { get; set; }

            [JsonProperty("slug")]
            public string slug { get; set; }

            [JsonProperty("updateEventDate")]
            public DateTime? updateEventDate { get; set; }

            [JsonProperty("updateType")]
            public UpdateTypeKind? updateType { get; set; }

            [JsonProperty("updateTypeDisplay")]
            public string updateTypeDisplay { get; set; }

            [JsonProperty("updated")]
            public DateTime? updated { get; set; }

            [JsonProperty("updatedBy")]
            public User updatedBy { get; set; }

            [JsonProperty("variantByDimensions")]
            public ResourceVariant variantByDimensions { get; set; }

            /// <summary>
            /// Full list of variants. variantByDimensions is a single variant picked by the server.
            /// </summary>
            [JsonProperty("variants")]
            public List<ResourceVariant> variants { get; set; }

            [JsonProperty("variantsExpected")]
            public bool variantsExpected { get; set; }

            [JsonProperty("version")]
            public string version { get; set; }

            /// <summary>
            /// Nullable here, while Company.watchListed is a plain bool, so the two shapes report a
            /// missing value differently.
            /// </summary>
            [JsonProperty("watchListed")]
            public bool? watchListed { get; set; }

            [JsonProperty("worksheetMetadata")]
            public List<ResourceFileWorksheetMetadata> worksheetMetadata { get; set; }
        }

        /// <summary>
        /// Connection over Resource, used by filesByFolderRecursive.
        /// </summary>
        public class ResourceConnection
        {
            [JsonProperty("edges")]
            public List<ResourceEdge> edges { get; set; }

            [JsonProperty("pageInfo")]
            public PageInfo pageInfo { get; set; }
        }

        /// <summary>
        /// resourceType is nullable, so an absent or null value stays null rather than becoming
        /// DROPIN_TEMPLATE.
        /// </summary>
        public class ResourceDisplay
        {
            [JsonProperty("description")]
            public string description { get; set; }

            [JsonProperty("downloadUrl")]
            public string downloadUrl { get; set; }

            [JsonProperty("imageAltText")]
            public string imageAltText { get; set; }

            [JsonProperty("imageUrl")]
            public string imageUrl { get; set; }

            [JsonProperty("resourceType")]
            public ResourceDisplayResourceType? resourceType { get; set; }

            [JsonProperty("seriesId")]
            public string seriesId { get; set; }

            [JsonProperty("title")]
            public string title { get; set; }
        }

        public class ResourceEdge
        {
            [JsonProperty("cursor")]
            public string cursor { get; set; }

            [JsonProperty("node")]
            public Resource node { get; set; }
        }

        /// <summary>
        /// periodOrder is a raw string here. ResourceVariant and VariantPreference read the same
        /// JSON name into PeriodOrderKind.
        /// </summary>
        public class ResourceFileWorksheetMetadata
        {
            [JsonProperty("periodOrder")]
            public string periodOrder { get; set; }

            [JsonProperty("reportingFrequency")]
            public string reportingFrequency { get; set; }

            /// <summary>
            /// Plain int, so a missing sheetId reads as 0.
            /// </summary>
            [JsonProperty("sheetId")]
            public int sheetId { get; set; }

            [JsonProperty("sheetName")]
            public string sheetName { get; set; }
        }

        public enum ResourceDisplayResourceType
        {
            DROPIN_TEMPLATE,
            OTHER,
            TOOLKIT,
        }

        /// <summary>
        /// driversWorksheets, periodOrder and theme are non-nullable enums. Missing values fall
        /// back to each enum's first member, for example ANNUAL_GROUPED for periodOrder.
        /// </summary>
        public class ResourceVariant
        {
            [JsonProperty("description")]
            public string description { get; set; }

            [JsonProperty("downloadUrl")]
            public string downloadUrl { get; set; }

            [JsonProperty("driversWorksheets")]
            public DriversWorksheetsKind driversWorksheets { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }

            [JsonProperty("periodOrder")]
            public PeriodOrderKind periodOrder { get; set; }

            [JsonProperty("theme")]
            public ThemeKind theme { get; set; }

            /// <summary>
            /// Reading this property raises an Obsolete warning, while periodOrder is still filled.
            /// </summary>
            [Obsolete("Field name changed to period_order")]
            [JsonProperty("type")]
            public string type { get; set; }

            [JsonProperty("userPreferred")]
            public bool userPreferred { get; set; }
        }

        /// <summary>
        /// Connection over versions of a resource, read through Resource.allVersions, with each
        /// node being a full Resource.
        /// </summary>
        public class ResourceVersionConnection
        {
            [JsonProperty("edges")]
            public List<ResourceVersionEdge> edges { get; set; }

            [JsonProperty("pageInfo")]
            public PageInfo pageInfo { get; set; }
        }

        public class ResourceVersionEdge
        {
            [JsonProperty("cursor")]
            public string cursor { get; set; }

            [JsonProperty("node")]
            public Resource node { get; set; }
        }

        /// <summary>
        /// Search results use the same connection layout, with FolderItem nodes.
        /// </summary>
        public class SearchItemConnection
        {
            [JsonProperty("edges")]
            public List<SearchItemEdge> edges { get; set; }

            [JsonProperty("pageInfo")]
            public PageInfo pageInfo { get; set; }
        }

        public class SearchItemEdge
        {
            [JsonProperty("cursor")]
            public string cursor { get; set; }

            [JsonProperty("node")]
            public FolderItem node { get; set; }
        }

        /// <summary>
        /// longUrl is the target address, and shortUrl is the shortened link that points to it.
        /// </summary>
        public class ShortUrl
        {
            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("longUrl")]
            public string longUrl { get; set; }

            [JsonProperty("shortUrl")]
            public string shortUrl { get; set; }
        }

        public enum TokenType
        {
            API,
            USER,
        }

        /// <summary>
        /// Inside GraphqlTypes this name hides System.Threading.Tasks.Task for any nested code.
        /// Files that import that namespace must qualify one or the other.
        /// </summary>
        public class Task
        {
            [JsonProperty("type")]
            public TaskType type { get; set; }
        }

        /// <summary>
        /// Listed in UserSetup.tasks. An unknown server value makes the whole UserSetup fail to
        /// deserialize.
        /// </summary>
        public enum TaskType
        {
            IPO_NOTIFICATIONS,
            MFA_SETUP,
            PASSWORD_CHANGE,
            USER_AGREEMENT,
        }

        /// <summary>
        /// toggled is a plain bool, so a response without it reads as false.
        /// </summary>
        public class ToggleWatchListItem
        {
            [JsonProperty("watchListItem")]
            public WatchListItem watchListItem { get; set; }
        }

        public enum UpdateTypeKind
        {
            PARTIAL,
            REGULAR,
        }

        public class UpdateEmailSettings
        {
            [JsonProperty("user")]
            public User user { get; set; }
        }

        public class UpdateMeMfaBackupTokens
        {
            [JsonProperty("mfaBackupTokens")]
            public List<string> mfaBackupTokens { get; set; }
        }

        public class UpdateMePassword
        {
            [JsonProperty("success")]
            public bool success { get; set; }
        }

        public class UpdateVariantPreference
        {
            [JsonProperty("user")]
            public User user { get; set; }
        }

        /// <summary>
        /// Despite the name, the list holds User objects, not WatchListItem objects.
        /// </summary>
        public class UpdateWatchList
        {
            [JsonProperty("watchList")]
            public List<User> watchList { get; set; }
        }

        /// <summary>
        /// mfaEnforced, mfaSetupComplete and staff are plain bools, so any of them not selected in
        /// the query reads as false.
        /// </summary>
        public class User
        {
            [JsonProperty("company")]
            public string company { get; set; }

            [JsonProperty("djangoGlobalPerms")]
            public List<string> djangoGlobalPerms { get; set; }

            [JsonProperty("emailSettings")]
            public EmailSettings emailSettings { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("mfaEnforced")]
            public bool mfaEnforced { get; set; }

            [JsonProperty("mfaSetupComplete")]
            public bool mfaSetupComplete { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }

            [JsonProperty("staff")]
            public bool staff { get; set; }

            [JsonProperty("variantPreference")]
            public VariantPreference variantPreference { get; set; }
        }

        /// <summary>
        /// tasks lists the setup tasks by TaskType. complete reads as false when absent, and so
        /// does every other plain bool here.
        /// </summary>
        public class UserSetup
        {
            [JsonProperty("complete")]
            public bool complete { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("tasks")]
            public List<Task> tasks { get; set; }
        }

        /// <summary>
        /// Same three enum fields as ResourceVariant. Missing values fall back to each enum's first
        /// member.
        /// </summary>
        public class VariantPreference
        {
            [JsonProperty("driversWorksheets")]
            public DriversWorksheetsKind driversWorksheets { get; set; }

            [JsonProperty("periodOrder")]
            public PeriodOrderKind periodOrder { get; set; }

            [JsonProperty("theme")]
            public ThemeKind theme { get; set; }
        }

        public enum FileTypeKind
        {
            DASHBOARD,
            DROPIN_TEMPLATE,
            EXECUTABLE,
            GUIDE_PDF,
            OTHER,
        }

        /// <summary>
        /// DOCUMENT has value 0, so it is what a non-nullable icon property holds when the field is
        /// missing. Inserting a member before it changes that fallback.
        /// </summary>
        public enum IconKind
        {
            DOCUMENT,
            EXECUTABLE,
            FOLDER,
            OTHER,
            SPREADSHEET,
        }

        public enum ModelUpdateType
        {
            ANNUAL_GROUPED,
            COMPANY_ANNOUNCEMENT,
            COMPANY_EARNINGS,
            DCF_TAB,
            LBO_TAB,
            MODEL_IMPROVEMENT,
            OTHER,
        }

        /// <summary>
        /// Shared id contract. Resource is the only class here that implements it.
        /// </summary>
        public interface Node
        {
            [JsonProperty("id")]
            string id { get; set; }
        }

        /// <summary>
        /// Links a user to a watched Resource. toggled is a plain bool, so a missing value reads as
        /// false.
        /// </summary>
        public class WatchListItem
        {
            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("resource")]
            public Resource resource { get; set; }

            [JsonProperty("toggled")]
            public bool toggled { get; set; }

            [JsonProperty("user")]
            public User user { get; set; }
        }
    }
}
