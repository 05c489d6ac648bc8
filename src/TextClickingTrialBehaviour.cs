using QuateVia.ingame.sectionpicking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Module specific trial implementation. A special trial implementation is needed, for example, if the module has more than one item in
/// a trial and they have differently effecting correctness (eg. 2 out of 4 items correct if withstanding mistakes).
/// </summary>
public class TextClickingTrialBehaviour : QuateVia.ingame.BaseTrialBehaviour {

    public override WispTarget GetWispTarget() {
        // Delegates to the module so the wisp follows the same target the robot would click.
        return ((ITextClickingModule)baseModule).GetWispTarget();
    }
}
