using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A parental gate button will prompt a parental gate when clicked,
/// or if the gate is already open (holder is logged in) then it will
/// directly invoke gatePassed
/// </summary>
public class ParentalGateButton : MonoBehaviour
{
	public UnityEvent gatePassed;

	public void Clicked()
	{
		// Only a passed gate invokes gatePassed. A wrong answer is ignored.
		ParentalGate.ShowParentalGate( delegate(bool result) 
		{
			if(result)
			{
				gatePassed.Invoke();
			}
		});
	}


}
