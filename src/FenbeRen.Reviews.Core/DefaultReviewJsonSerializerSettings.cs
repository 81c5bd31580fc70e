/*
 * Holds one process-wide Newtonsoft serializer, built once in the static constructor, that ignores
 * reference loops, writes unindented JSON and applies ReviewOpinionConverter.
 */
namespace FenbeRen.Reviews.Core;
using Newtonsoft.Json;

public static class DefaultReviewJsonSerializerSettings
{
    static DefaultReviewJsonSerializerSettings()
    {
        JsonSerializer = JsonSerializer.Create(new JsonSerializerSettings()
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Newtonsoft.Json.Formatting.None,
            Converters = { new FenbeRen.Reviews.Core.Converters.ReviewOpinionConverter() }
        });
    }
    public static JsonSerializer JsonSerializer { get; }
}
