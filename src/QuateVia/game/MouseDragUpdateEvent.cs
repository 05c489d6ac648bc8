namespace QuateVia.game
{
    /// <summary>
    /// Sent each frame that a drag of the sender moves.
    /// </summary>
    public class MouseDragUpdateEvent : MouseDragEvent
    {
    }
}
