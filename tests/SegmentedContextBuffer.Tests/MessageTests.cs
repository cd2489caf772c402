/*
 * Covers loading BinaryMessage and ImageMessage from bytes, streams and files, where each load
 * replaces role, data and MIME type. Also covers the two MimeTypeUtils lookups, by leading bytes
 * and by file extension.
 */
using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Messages;
using SegmentedContextBuffer.Utility;
using Xunit;

namespace SegmentedContextBuffer.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// Six bytes the sniffer reports as image/png, reused as file content and as stream
        /// content.
        /// </summary>
        private static readonly byte[] Png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A];

        [Fact]
        public void BinaryAndImageLoadFromBytesStreamAndFile()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            File.WriteAllBytes(file, Png);

            BinaryMessage binary = new BinaryMessage(MessageRoles.None, []);
            binary.LoadFromFile(MessageRoles.User, file);
            Assert.Equal((MessageRoles.User, "image/png", Path.GetFileName(file)), (binary.Role, binary.MimeType, binary.SourceFileName));
            Assert.Equal(Png, binary.Data);
            // Length is 8 for these 6 data bytes, so it is not the raw byte count.
            Assert.Equal(8, binary.Length);

            binary.LoadFromStream(MessageRoles.Assistant, new MemoryStream([1, 2, 3]));
            // Stream data matching no known signature falls back to application/octet-stream, and
            // the file name from the earlier load is cleared.
            Assert.Equal(("application/octet-stream", null), (binary.MimeType, binary.SourceFileName));

            ImageMessage image = new ImageMessage(MessageRoles.None, [], null);
            // A null MIME type with empty data yields image/png.
            Assert.Equal("image/png", image.MimeType);
            image.LoadFromBytes(MessageRoles.User, [0xFF, 0xD8, 0xFF, 0xE0], altText: "photo");
            Assert.Equal(("image/jpeg", "photo"), (image.MimeType, image.AltText));
            // An explicit MIME type wins over the one the PNG bytes would give; LoadFromFile
            // without one yields image/png again.
            image.LoadFromStream(MessageRoles.User, new MemoryStream(Png), "image/x-custom", "s");
            Assert.Equal(("image/x-custom", "s"), (image.MimeType, image.AltText));
            image.LoadFromFile(MessageRoles.System, file, altText: "f");
            Assert.Equal((MessageRoles.System, "image/png", "f"), (image.Role, image.MimeType, image.AltText));
        }

        [Theory]
        [InlineData(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, "image/png")]
        [InlineData(new byte[] { 0xFF, 0xD8, 0xFF, 0xDB }, "image/jpeg")]
        [InlineData(new byte[] { 0x47, 0x49, 0x46, 0x38 }, "image/gif")]
        [InlineData(new byte[] { 0x42, 0x4D, 0x00, 0x00 }, "image/bmp")]
        [InlineData(new byte[] { 0x49, 0x49, 0x2A, 0x00 }, "image/tiff")]
        [InlineData(new byte[] { 0x4D, 0x4D, 0x00, 0x2A }, "image/tiff")]
        [InlineData(new byte[] { 0x89, 0x50, 0x4E }, "application/octet-stream")]
        [InlineData(new byte[] { 0x25, 0x50, 0x44, 0x46 }, "application/octet-stream")]
        public void SniffsMimeTypeFromBytes(byte[] data, string expected)
        {
            Assert.Equal(expected, MimeTypeUtils.GuessMimeTypeFromBytes(data));
        }

        [Theory]
        [InlineData("a/photo.PNG", "image/png")]
        [InlineData("b.jpg", "image/jpeg")]
        [InlineData("d.gif", "image/gif")]
        [InlineData("e.bmp", "image/bmp")]
        [InlineData("f.webp", "image/webp")]
        [InlineData("g.tiff", "image/tiff")]
        [InlineData("noextension", "application/octet-stream")]
        public void MapsFileExtensionToMimeType(string path, string expected)
        {
            Assert.Equal(expected, MimeTypeUtils.GetMimeTypeFromFileExtension(path));
        }
    }
}
