namespace QuateVia.game
{
    /// <summary>
    /// Sent when a press is released over the sender it started on without turning into a drag.
    /// </summary>
    public class MouseClickedEvent : MouseEvent
    {
    }
}
