namespace QuateVia.game
{
    /// <summary>
    /// Sent when a press starts over the sender.
    /// </summary>
    public class MouseDownEvent : MouseEvent
    {
    }
}
