/*
 * Maps content to a MIME type in one of two ways: by comparing its first bytes against a few image
 * signatures, or by the file extension. Both fall back to application/octet-stream.
 */
namespace SegmentedContextBuffer.Utility
{
    public static class MimeTypeUtils
    {
        public static string GuessMimeTypeFromBytes(byte[] data)
        {
            // Basic magic number detection
            if (data.Length >= 4)
            {
                // Data shorter than 4 bytes is never matched, even for signatures that need only
                // two or three bytes. Checks run in order and the first match wins.
                if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
                    return "image/png";
                if (data[0] == 0xFF && data[1] == 0xD8)
                    return "image/jpeg";
                if (data[0] == 0x47 && data[1] == 0x49 && data[2] == 0x46)
                    return "image/gif";
                if (data[0] == 0x42 && data[1] == 0x4D)
                    return "image/bmp";
                if ((data[0] == 0x49 && data[1] == 0x49) || // II (little-endian)
                     (data[0] == 0x4D && data[1] == 0x4D))  // MM (big-endian)
                    return "image/tiff";
            }
            return "application/octet-stream";
        }

        public static string GetMimeTypeFromFileExtension(string path)
        {
            // Lowercasing lets .PNG match .png; a path with no extension gives an empty string and
            // so the fallback.
            var ext = Path.GetExtension(path).ToLowerInvariant();
            return ext switch
            {
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".gif" => "image/gif",
                ".bmp" => "image/bmp",
                ".webp" => "image/webp",
                ".tif" or ".tiff" => "image/tiff",
                _ => "application/octet-stream"
            };
        }
    }

}
