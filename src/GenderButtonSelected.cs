/*
 * Keeps the Animator's isOn bool in step with the sibling Toggle's isOn, so the button's animation
 * follows its selection state.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof( Toggle ), typeof( Animator ) )]
public class GenderButtonSelected : MonoBehaviour 
{
	static readonly int PARAM_IS_ON = Animator.StringToHash( "isOn" );

	private Animator animator;
	private Toggle toggle;

	private void Awake()
	{
		animator = GetComponent<Animator>();
		toggle = GetComponent<Toggle>();
	}
	
	private void OnEnable()
	{
		animator.SetBool( PARAM_IS_ON, toggle.isOn );
	}

	private void Start()
	{
		// Play puts an initially selected button straight into the Selected state instead of
		// waiting for a transition driven by the bool.
		if( toggle.isOn )
			animator.Play( "Selected" );
		
		ButtonSelected( toggle.isOn );
	}

	public void ButtonSelected( bool value )
	{
		animator.SetBool( PARAM_IS_ON, value );
	}
}
