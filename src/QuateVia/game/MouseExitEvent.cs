namespace QuateVia.game
{
    /// <summary>
    /// Sent when the pointer leaves the sender.
    /// </summary>
    public class MouseExitEvent : MouseEvent
    {
    }
}
