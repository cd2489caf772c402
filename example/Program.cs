/*
 * Builds a three-segment ContextBuffer and renders it as plain text through the caller-supplied
 * PlainFormatter. It then writes the buffer to a file, either the first command-line argument or
 * context.ctxbuf, and reloads it with ContextBufferPersistence. The reloaded buffer is printed so
 * the two renderings can be compared.
 */
using SegmentedContextBuffer.Context;
using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Extensions;
using SegmentedContextBuffer.Messages;
using SegmentedContextBuffer.PluginInterfaces;
using SegmentedContextBuffer.Segments;

// Builds a small context, prints it, saves it, loads it back and prints the loaded context.
string path = args.Length > 0 ? args[0] : "context.ctxbuf";
PlainFormatter formatter = new PlainFormatter();

ContextBuffer buffer = new ContextBuffer();

// Required segments are rendered before all others; among the rest, lower Priority values come
// first, as the ordering test shows.
FixedSegment system = new FixedSegment("system", 200) { Required = true, Priority = 1 };
system.Append(new ChatMessage(MessageRoles.System, "You are a helpful assistant."));
buffer.AddSegment(system);

RollingSegment chat = new RollingSegment("chat", 200) { Priority = 2 };
chat.Append(new ChatMessage(MessageRoles.User, "What is in this picture?"));
chat.Append(new ChatMessage(MessageRoles.Assistant, "A single red pixel."));
buffer.AddSegment(chat);

LimitedSegment images = new LimitedSegment("images", 200) { Priority = 3 };
byte[] png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];
images.Append(new ImageMessage(MessageRoles.User, png, "image/png", "a red pixel"));
buffer.AddSegment(images);

Console.WriteLine("== context ==");
// Padding is turned off so the printout ends right after the last message instead of being filled
// out to a token block.
Console.Write(buffer.GenerateContextPlainText(formatter, applyTokenPadding: false));

buffer.SaveToFile(path);
Console.WriteLine($"== saved to {path}, loaded back ==");

ContextBuffer loaded = ContextBufferPersistence.LoadFromFile(path);
Console.Write(loaded.GenerateContextPlainText(formatter, applyTokenPadding: false));

/// <summary>
/// The caller's part: renders a chat message as "role: text", a binary or image message by its MIME type and size.
/// </summary>
class PlainFormatter : IMessageFormatter
{
    public bool IsSupportedMessageRole(MessageRoles role) => true;

    /// <summary>
    /// ImageMessage is matched by the BinaryMessage arm, so the image here prints as "[image/png, 8
    /// bytes]", counting Data bytes rather than the message's Length.
    /// </summary>
    public string FormatText(MessageBase message) => message switch
    {
        ChatMessage chat => $"{chat.Role}: {chat.Text}",
        BinaryMessage binary => $"{binary.Role}: [{binary.MimeType}, {binary.Data.Length} bytes]",
        _ => message.Role.Name
    };

    public object FormatPayload(MessageBase message) => FormatText(message);

    public IEnumerable<object> FormatSegmentPayload(SegmentBase segment) => segment.GetMessages().Select(FormatPayload);
}
