/*
 * Builds a Unity WWWForm from any derived model by reflection, adding one text field for each
 * readable, non-indexed public instance property whose value is not null.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;
using System.Reflection;
using System.Globalization;

namespace Cloud.Models
{
    public class MelvotraModel
    {
        public WWWForm ToWWWForm()
        {
            if (this == null)
            {
                throw new ArgumentNullException(GetType().Name, "Cannot convert a null object to WWWForm.");
            }

            var form = new WWWForm();
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexed properties are skipped because GetValue with no index arguments cannot
                // read them.
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    var value = property.GetValue(this, null);
                    // A null property leaves no field at all in the form, not an empty one.
                    if (value != null)
                    {
                        // A property marked [JsonProperty("user_id")] is sent as "user_id".
                        // Without the attribute, or when the attribute gives no name, the property
                        // name itself is used.
                        var jsonPropertyName = property.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName;
                        var fieldName = jsonPropertyName ?? property.Name;
                        // Values are formatted with the invariant culture, so numbers and dates
                        // do not depend on the device locale.
                        form.AddField(fieldName, Convert.ToString(value, CultureInfo.InvariantCulture));
                    }
                }
            }
            return form;
        }
    }
}
