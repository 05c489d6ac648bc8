/// <summary>
/// Depth layers of the game's objects, back to front: GameObjectExtensions.SetObjectLayer puts an
/// object at z = -0.05 per step, so a later layer is drawn in front of an earlier one.
/// </summary>
public enum ObjectLayer
{
	Layer_Default,
	NotUsedInGame,
	INGAME,
	ITEM,
	IN_GAME_ITEM,
	Interactive,
	GameInstructions_01,
	FOREGROUND_2,
	LAYER_RAYCASTUI
}
