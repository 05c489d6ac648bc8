namespace QuateVia.game
{
    /// <summary>
    /// Sent when a press that started over the sender is released.
    /// </summary>
    public class MouseUpEvent : MouseEvent
    {
    }
}
