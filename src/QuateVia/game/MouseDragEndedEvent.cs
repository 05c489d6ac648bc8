namespace QuateVia.game
{
    /// <summary>
    /// Sent when a drag of the sender is released.
    /// </summary>
    public class MouseDragEndedEvent : MouseDragEvent
    {
    }
}
