namespace QuateVia.game
{
    /// <summary>
    /// Sent when a press over the sender has moved past the drag threshold.
    /// </summary>
    public class MouseDragStartedEvent : MouseDragEvent
    {
    }
}
