/*
 * Base class for API model objects that fill themselves in lazily over HTTP. Subclasses keep their
 * values in private fields and read them through SafeReturn by field name. A null field triggers a
 * single fetch of the Self URL, and the response's JSON-mapped properties are copied back onto
 * this instance. Collection properties go through GetFromUriAndReturn instead, which loads the URL
 * held in the matching "...Uri" property, following all pages for list types. AttemptedUpdate is
 * the state shared between these paths. Refresh forces a new fetch and clears the non-JSON
 * properties.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using MdsRequests.Auth.App;
using MdsRequests.Helpers;
using MdsRequests.MdsEquityModelSeries.Helpers;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// The self-referencing constraint lets UpdateProperties deserialize the Self response directly
    /// into the concrete subclass T, so the property copy compares identical types.
    /// </summary>
    public abstract class BaseEquityModelClass<T> where T : BaseEquityModelClass<T>
    {
        /// <summary>
        /// URL this object is re-fetched from. UpdateProperties, and so any lazy getter that finds
        /// a null field, needs it set or the ToString call throws.
        /// </summary>
        [JsonProperty("self")]
        public Uri Self { get; set; }

        /// <summary>
        /// Set after SafeReturn's lazy fetch has run, so later null fields are returned as null
        /// instead of being fetched again.
        /// </summary>
        public bool AttemptedUpdate { get; set; } = false;

        /// <summary>
        /// This method will refresh the data in this class, using its self URL.
        /// All properties with a JsonPropertyAttribute will be populated from the properties of the returned object that have the same name and type.
        /// All other properties will be set to null.
        /// </summary>
        public void Refresh()
        {
            UpdateProperties();

            // Clears every public property without JsonProperty: the lazily loaded collections,
            // which refetch on next access, and AttemptedUpdate, which reflection resets to false.
            GetType().GetProperties()
                 .Where(p => !p.CustomAttributes.Any((a) => { return a.AttributeType.Name == "JsonPropertyAttribute"; }))
                 .ToList()
                 .ForEach(y => { y.SetValue(this, null); }); 
        }

        protected void UpdateProperties()
        {
            MdsResponse<T> response = new MdsRequestsBase().ReturnMdsResponse<T>(
                this.Self.ToString(),
                Jwt.Get()
            );

            if (response.IsSuccessful)
            {
                T returnedObject = response.Result;
                // Marks the returned copy so its getters, which CopyJsonAttributes reads, return
                // null for absent fields instead of fetching the same URL themselves.
                returnedObject.AttemptedUpdate = true;

                PropertyMapper.CopyJsonAttributes(returnedObject, this);
            }
            else
            {
                // Any unsuccessful response surfaces as a plain Exception carrying only the status
                // description.
                throw new Exception(response.Response.StatusDescription);
            }
        }

        /// <summary>
        /// fieldName must match a non-public field exactly, case included. Value-type fields are
        /// boxed and never null, so they never trigger a fetch.
        /// </summary>
        protected object SafeReturn(string fieldName, bool allowNull = false)
        {
            object returnObject;

            try
            {
                returnObject = GetObjectFromField(fieldName);
            }
            catch (NullReferenceException)
            {
                returnObject = null;
            }

            if (!allowNull && returnObject == null)
            {
                if (!this.AttemptedUpdate)
                {
                    this.UpdateProperties();
                    // Skipped if UpdateProperties throws, so a failed fetch is tried again on the
                    // next read.
                    this.AttemptedUpdate = true;
                }

                returnObject = GetObjectFromField(fieldName);
            }

            return returnObject;
        }

        /// <summary>
        /// No once-only guard applies here, so a fetch that leaves the field null is repeated on
        /// the next access.
        /// </summary>
        protected dynamic GetFromUriAndReturn<TProperty, TInner>(string fieldName)
        {
            object returnObject = GetObjectFromField(fieldName);

            if (returnObject == null)
            {
                this.SetFieldFromUri<TProperty, TInner>(fieldName);

                returnObject = GetObjectFromField(fieldName);
            }

            return returnObject;
        }

        /// <summary>
        /// For single objects; TInner matters only on the list path, so object fills it.
        /// </summary>
        protected dynamic GetFromUriAndReturn<TProperty>(string fieldName)
        {
            return this.GetFromUriAndReturn<TProperty, object>(fieldName);
        }

        protected void SetFieldFromUri<TProperty, TInner>(string propertyName)
        {
            bool isListType = typeof(TProperty).IsGenericType && (typeof(TProperty).GetGenericTypeDefinition() == typeof(MdsRootListResultObject<>));
            // Looks up propertyName + "Uri" ignoring case, e.g. "timeSeriesSet" finds
            // TimeSeriesSetUri, whose getter may fetch Self first.
            string fullUrl = PropertyMapper.GetUriProperty(this, propertyName).ToString();
            object result;

            if (isListType)
            {
                result = MdsPageIterator.IterateAllPages<TInner>(Jwt.Get(), fullUrl).Result;
            }
            else
            {
                result = new MdsRequestsBase().ReturnMdsResponse<TProperty>(
                    fullUrl,
                    Jwt.Get()
                ).Result;
            }

            // Writes through the public property found case-insensitively, e.g. "scenarios" hits
            // Scenarios, whose setter stores the private field read back by GetFromUriAndReturn.
            GetType().GetProperty(propertyName, BindingFlags.IgnoreCase |
                                                BindingFlags.Public |
                                                BindingFlags.NonPublic |
                                                BindingFlags.Instance)
                     .SetValue(this, result);
        }

        protected object GetObjectFromField(string fieldName)
        {
            var fieldInfo = GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);

            return fieldInfo.GetValue(this);
        }

        protected object GetObjectFromProperty(string propertyName, bool ignoreCase = true)
        {
            BindingFlags caseSensitivity = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            caseSensitivity = ignoreCase ? caseSensitivity | BindingFlags.IgnoreCase : caseSensitivity;

			var propertyInfo = GetType().GetProperty(propertyName, caseSensitivity);

            return propertyInfo.GetValue(this);
        }
    }
}
