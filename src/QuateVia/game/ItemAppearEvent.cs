namespace QuateVia.game
{
    /// <summary>
    /// Sent when a renderer of the item became visible to a camera.
    /// </summary>
    public class ItemAppearEvent : ItemEvent
    {
    }
}
