/// <summary>
/// Turns each listed object on or off to match the global cheat flag, both on enable and whenever
/// the cheats-toggled listener fires. Null entries are skipped.
/// </summary>
public class ToggleWithCheats : UnityEngine.MonoBehaviour {

	public UnityEngine.GameObject[] toggleObjects;
	
	public void CheatsToggled(bool value){
		if(toggleObjects != null){
			foreach(UnityEngine.GameObject toggleObject in toggleObjects){
				if(toggleObject != null){
					toggleObject.SetActive(value);
				}
			}
		}
	}

	private void OnEnable(){
		CheatsToggled(QuateVia.Ekapeli.CheatsEnabled);
	}

	private void Start(){
		// Subscribed in Start and removed in OnDestroy, so it keeps reacting while disabled.
		QuateVia.Ekapeli.cheatsToggledListener += CheatsToggled;
	}
	
	private void OnDestroy(){
		QuateVia.Ekapeli.cheatsToggledListener -= CheatsToggled;
	}
}
