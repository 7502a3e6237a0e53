/*
 * Reflection helpers for the lazy-loading model classes. CopyJsonAttributes moves JSON-mapped
 * property values from a freshly fetched object onto an existing one, and GetUriProperty finds the
 * link that a collection property loads from.
 */
using System;
using Newtonsoft.Json;
using System.Reflection;
using MdsRequests.Helpers;
using MdsRequests.Auth.App;
using MdsRequests.MdsEquityModelSeries.Constructs;
using System.Linq;

namespace MdsRequests.MdsEquityModelSeries.Helpers
{
    public class PropertyMapper
    {
        /// <summary>
        /// Reads each JsonProperty-marked public property of parent through its getter and writes
        /// it to the first child property with the same name and exact type. Parent properties with
        /// no match are skipped.
        /// </summary>
        public static void CopyJsonAttributes<TParent, TChild>(TParent parent, TChild child) where TParent : class where TChild : class
        {
            PropertyInfo[] jsonParentProperties = parent.GetType()
                                                        .GetProperties()
                                                        .Where(p => p.GetCustomAttribute<JsonPropertyAttribute>() != null)
                                                        .ToArray();
            PropertyInfo[] childProperties = child.GetType()
                                                  .GetProperties();

            foreach (var parentProperty in jsonParentProperties)
            {
                foreach (var childProperty in childProperties)
                {
                    if (PropertiesMatch(parentProperty, childProperty))
                    {
                        childProperty.SetValue(child, parentProperty.GetValue(parent));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// With the default suffix, "timeSeriesSet" becomes "timeSeriesSetUri", which matches
        /// TimeSeriesSetUri when case is ignored. The property must exist, or GetValue is called on
        /// null and throws.
        /// </summary>
        public static Uri GetUriProperty<T>(T classObject, string propertyName, string concatOnPropertyNameToSearch = "Uri") where T : class
        {
            string propertyToGet = propertyName + concatOnPropertyNameToSearch;
            var classProperty = classObject.GetType()
                                           .GetProperty(propertyToGet, BindingFlags.IgnoreCase | 
                                                                       BindingFlags.Public | 
                                                                       BindingFlags.NonPublic | 
                                                                       BindingFlags.Instance);

            return (Uri)classProperty.GetValue(classObject);
        }

        /// <summary>
        /// Names are compared case-sensitively and types must be identical; assignable types do not
        /// count.
        /// </summary>
        private static bool PropertiesMatch(PropertyInfo parentProperty, PropertyInfo childProperty)
        {
            return (parentProperty.Name == childProperty.Name) &&
                   (parentProperty.PropertyType == childProperty.PropertyType);
        }
    }
}
