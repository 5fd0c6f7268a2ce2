// Stands in for Microsoft.Maui.Essentials on non-Android builds (its net10.0 assembly throws
// NotImplementedInReferenceAssemblyException off-device): e-mail composing. No mail app exists on
// the host, so the message is only recorded for tests to read.
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.ApplicationModel.Communication;

public static class Email
{
    /// <summary>Stand-in only: the message last passed to ComposeAsync.</summary>
    public static EmailMessage LastMessage { get; set; }

    public static Task ComposeAsync(EmailMessage message)
    {
        LastMessage = message;
        return Task.CompletedTask;
    }
}

public class EmailMessage
{
    public string Subject { get; set; }

    public string Body { get; set; }

    public EmailBodyFormat BodyFormat { get; set; }

    public List<EmailAttachment> Attachments { get; set; } = new();
}

public enum EmailBodyFormat
{
    PlainText,
    Html
}

public class EmailAttachment : FileBase
{
    public EmailAttachment(string fullPath) : base(fullPath) { }
}
