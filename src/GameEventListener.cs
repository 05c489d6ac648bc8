/// <summary>
/// A listener of the game events of type T that an EventDispatcher sends (see
/// GameObjectExtensions.AddEventListener).
/// </summary>
public delegate void GameEventListener<T>(T e) where T : QuateVia.game.BaseEvent;
