namespace QuateVia.game
{
    /// <summary>
    /// An event about the item (gameObject) itself rather than the pointer.
    /// </summary>
    public class ItemEvent : BaseEvent
    {
    }
}
