namespace QuateVia.game
{
    /// <summary>
    /// Sent when the pointer moves onto the sender.
    /// </summary>
    public class MouseEnterEvent : MouseEvent
    {
    }
}
