/*
 * Reads a JSON array into a list of diagnostics, choosing the concrete type of each element by
 * which properties it carries. Writing is left to default serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIVOTO.Core.Data.Diagnostics.Json
{
    public class DiagnosticListJsonConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false, Newtonsoft does not call WriteJson and serializes the list
        /// normally.
        /// </summary>
        public override bool CanWrite => false;
        public override bool CanRead => true;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<IDiagnosticBase>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException("Use default serialization.");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonArray = JArray.Load(reader);
            var diagList = new List<IDiagnosticBase>();

            // Tokens that are not JSON objects are dropped.
            foreach (var token in jsonArray)
            {
                if (token is JObject obj)
                {
                    IDiagnosticBase diag = null;

                    // Status is tested first, so an object with both Status and State becomes a
                    // Diagnostic.
                    if (obj.Properties().Any(p => p.Name == "Status"))
                    {
                        diag = new Diagnostic();
                    }
                    else if (obj.Properties().Any(p => p.Name == "State"))
                    {
                        diag = new DiagnosticExt();
                    }

                    // An object that has neither property is skipped as well.
                    if (diag == null) continue;
                    // Populate fills the new instance using this serializer's settings, so its
                    // other converters still apply.
                    serializer.Populate(obj.CreateReader(), diag);
                    diagList.Add(diag);
                }
            }

            return diagList;
        }
    }
}
