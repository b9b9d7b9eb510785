namespace updater.Model.Message
{
    /// <summary>
    /// Sent through the Messenger when the update has finished.
    /// </summary>
    public class WindowClosingMessage
    {
        public string Reason { get; set; }
    }
}
