/*
 * Editor context-menu hooks that call LevelInstructions.ShowInstructions with text only, sounds
 * only, or both, so each layout and sound path can be checked by hand.
 */
using QuateVia.ingame;
using UnityEngine;

public class InstructionsTest : MonoBehaviour
{
    public LevelInstructions levelInstructions;
    
    public AudioClip[] testSounds;


    [ContextMenu("TestText")]
    private void TestText()
    {
        levelInstructions.ShowInstructions("Testing text!", null);
    }
    
    [ContextMenu("TestSound")]
    private void TestSound()
    {
        // Null text hides the text area and turns the layout element on.
        levelInstructions.ShowInstructions(null, testSounds);
    }
    
    [ContextMenu("TestBoth")]
    private void TestBoth()
    {
        levelInstructions.ShowInstructions("Climb the correct ladder. Enter. This is actually longer text than usual. Does it still work alright?\n\nMaybe it does?", testSounds);
    }
}
