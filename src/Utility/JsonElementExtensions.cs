/*
 * Reads optional typed properties from a JSON object, returning null instead of throwing when a
 * property is missing or has a different kind.
 */
using System.Text.Json;

namespace SegmentedContextBuffer.Utility
{
    public static class JsonElementExtensions
    {
        public static int? GetIntOrNull(this JsonElement element, string propertyName)
        {
            // TryGetProperty throws if the element itself is not a JSON object, so only a missing
            // or mistyped property yields null, not a wrong element kind.
            if (element.TryGetProperty(propertyName, out var property) &&
                property.ValueKind == JsonValueKind.Number &&
                property.TryGetInt32(out int value))
            {
                // A number with a fraction or outside the int range comes back as null.
                return value;
            }
            return null;
        }

        public static string? GetStringOrNull(this JsonElement element, string propertyName)
        {
            if (element.TryGetProperty(propertyName, out var property) &&
                property.ValueKind == JsonValueKind.String)
            {
                return property.GetString();
            }
            return null;
        }
    }
}
