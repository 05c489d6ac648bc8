/*
 * Wraps a tag string in a small type, with shared static instances for five preset tags.
 */
using UnityEngine;

public class GameObjectType
{
    public string tag;

    public GameObjectType( string tag )
    {
        this.tag = tag;
    }

    /// <summary>
    /// Each preset is created once by the static initializer and shared by every caller.
    /// </summary>
    public static GameObjectType BACKGROUNDIMAGE = new GameObjectType( "TAG_BACKGROUNDIMAGE" );
    public static GameObjectType BACKGROUND      = new GameObjectType( "TAG_BACKGROUND" );
    public static GameObjectType INGAME          = new GameObjectType( "TAG_INGAME" );
    public static GameObjectType GUI             = new GameObjectType( "TAG_GUI" );
    public static GameObjectType TOP             = new GameObjectType( "TAG_TOP" );
}
