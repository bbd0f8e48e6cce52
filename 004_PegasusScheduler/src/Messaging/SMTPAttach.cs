namespace Pegasus.Scheduler.Messaging
{
    /// <summary>
    /// One attachment of an e-mail: its file name and content.
    /// </summary>
    public class SMTPAttach
    {
        public SMTPAttach()
        {
        }

        public SMTPAttach(string desiredFilename, byte[] binaryContent)
        {
            DesiredFilename = desiredFilename;
            BinaryContent = binaryContent;
        }

        public string DesiredFilename { get; set; }
        public byte[] BinaryContent { get; set; }
    }
}
