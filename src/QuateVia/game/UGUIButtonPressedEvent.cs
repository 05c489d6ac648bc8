namespace QuateVia.game
{
    /// <summary>
    /// Sent when the UGUI Button on the sender was pressed (its onClick).
    /// </summary>
    public class UGUIButtonPressedEvent : BaseEvent
    {
    }
}
