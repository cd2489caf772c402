using System.IO;
using SegmentedContextBuffer.Enums;

/// <summary>
/// Represents an image message with an optional alt text.
/// </summary>
namespace SegmentedContextBuffer.Messages
{
    /// <summary>
    /// Alt text is written after the base fields, so a reader must call the base Deserialize first
    /// for the stream position to line up.
    /// </summary>
    public class ImageMessage : BinaryMessage
    {
        /// <summary>
        /// Used when the caller passes a null, empty or whitespace MIME type; only the constructor
        /// applies it, the Load methods pass the value through as given.
        /// </summary>
        private const string IMAGE_MIMETYPE_DEFAULT = "image/png";


        /// <inheritdoc />
        public override MessageTypes TypeId => MessageTypes.Image;


        /// <summary>
        /// Gets or sets the optional alt text for the image.
        /// </summary>
        public string AltText { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="ImageMessage"/> class.
        /// </summary>
        /// <param name="role">The role of the message.</param>
        /// <param name="data">The image data.</param>
        /// <param name="mimeType">The MIME type of the image.</param>
        /// <param name="altText">Optional alt text for the image.</param>
        public ImageMessage(MessageRoles role, byte[] data, string mimeType, string altText = null)
            : base(role, data, string.IsNullOrWhiteSpace(mimeType) ? IMAGE_MIMETYPE_DEFAULT : mimeType)
        {
            // A null alt text is kept here but written as an empty string, so it comes back as
            // empty rather than null after a round trip.
            this.AltText = altText;
        }


        /// <inheritdoc />
        public override void Serialize(BinaryWriter writer)
        {
            // Order must match Deserialize: base fields first, then the alt text.
            base.Serialize(writer);

            // The null check matters because WriteString encodes the value directly.
            WriteString(writer, this.AltText ?? string.Empty);
        }


        /// <inheritdoc />
        public override void Deserialize(BinaryReader reader)
        {
            // Reads the base fields before the alt text to mirror Serialize.
            base.Deserialize(reader);

            // Alt text is limited to the same 256 KiB cap as any other ReadString call.
            this.AltText = ReadString(reader);
        }


        /// <summary>
        /// Loads image data from a byte array.
        /// </summary>
        /// <param name="role">The role of the message.</param>
        /// <param name="data">The image data.</param>
        /// <param name="mimeType">The MIME type of the image.</param>
        /// <param name="altText">Optional alt text for the image.</param>
        public virtual void LoadFromBytes(MessageRoles role, byte[] data, string mimeType = null, string altText = null)
        {
            // The base call runs first so the alt text set afterwards is the one that stays.
            base.LoadFromBytes(role, data, mimeType);

            this.AltText = altText;
        }


        /// <summary>
        /// Loads image data from a stream.
        /// </summary>
        /// <param name="role">The role of the message.</param>
        /// <param name="input">The input stream.</param>
        /// <param name="mimeType">The MIME type of the image.</param>
        /// <param name="altText">Optional alt text for the image.</param>
        public virtual void LoadFromStream(MessageRoles role, Stream input, string mimeType = null, string altText = null)
        {
            // The base call runs first so the alt text set afterwards is the one that stays.
            base.LoadFromStream(role, input, mimeType);

            this.AltText = altText;
        }


        /// <summary>
        /// Loads image data from a file.
        /// </summary>
        /// <param name="role">The role of the message.</param>
        /// <param name="filePath">The path to the image file.</param>
        /// <param name="mimeType">The MIME type of the image.</param>
        /// <param name="altText">Optional alt text for the image.</param>
        public virtual void LoadFromFile(MessageRoles role, string filePath, string mimeType = null, string altText = null)
        {
            // The base call runs first so the alt text set afterwards is the one that stays.
            base.LoadFromFile(role, filePath, mimeType);

            this.AltText = altText;
        }
    }
}
