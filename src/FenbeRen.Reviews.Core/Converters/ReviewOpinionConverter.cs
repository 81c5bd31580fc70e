/*
 * Turns JSON into the matching ReviewOpinion subtype. It reads the whole token, looks at its Kind
 * property, and hands the same token to Json.NET as Pass, Fail or Return. Writing is left entirely
 * to the serializer.
 */
using System;
using FenbeRen.Reviews.Core.Funs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenbeRen.Reviews.Core.Converters {
    /// <summary>
    /// ref to 
    /// https://stackoverflow.com/questions/8030538/how-to-implement-custom-jsonconverter-in-json-net
    /// </summary>
    public class ReviewOpinionConverter: JsonConverter {
        
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ReviewOpinion);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The object is read in full first, so that Kind can be inspected and the same token
            // deserialized again. A token without Kind yields null rather than an error.
            var jobj = JToken.ReadFrom(reader);
            var token = jobj.SelectToken("Kind");
            if (token is null){
                return null;
            }

            var cmdKind = token.ToObject<ReviewKinds>();
            return this.DeserializeCmd(jobj, cmdKind);
        }        

        private ReviewOpinion DeserializeCmd(JToken json, ReviewKinds kind) {
            // Any Kind value outside the three listed cases throws NotImplementedException.
            return kind switch {
                ReviewKinds.Pass => json.ToObject<ReviewOpinion.Pass>(),
                ReviewKinds.Fail => json.ToObject<ReviewOpinion.Fail>(),
                ReviewKinds.Return => json.ToObject<ReviewOpinion.Return>(),
                _ => throw new NotImplementedException($"未预料到的审核类型={kind}")
            };
        }

        /// <summary>
        /// Writes the value with the serializer's normal handling and adds no Kind logic of its
        /// own.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }

}
