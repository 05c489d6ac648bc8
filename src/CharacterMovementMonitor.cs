using UnityEngine;

public class CharacterMovementMonitor : MonoBehaviour { 

	const float avatarWalkAnimationSpeed = 3f; //Slow enough to look okay "standard", but not wait too
							//long "feel" wise. 
	
	const float minCompareInterval = 0.005f;

	bool m_walking; //To determine if the avatar is walking. 

	public ScriptCharacter character;

	Vector3 m_lastPosition;

	float m_lastCompareTime;

	void Start()
	{
		m_lastPosition = transform.position;
		m_walking = false;

		character.AnimationSide ("characterIdleSide", 1, 1f);
	}

	void FixedUpdate()
	{
		// minCompareInterval is far below a typical fixed step, so in practice this compares every
		// fixed update.
		if(Time.fixedTime - m_lastCompareTime >= minCompareInterval)
		{
			m_lastCompareTime = Time.fixedTime;
		
			Vector3 newPosition = transform.position;
			float movedDistance = Vector3.Distance (m_lastPosition, newPosition);
	
			if(movedDistance > 0.00001f)
			{
				Vector3 moveVector = (newPosition - m_lastPosition);
	
				// The sideways flip needs more than 0.05 units of X movement per comparison, so
				// small drift never turns the character.
				if (Mathf.Abs (moveVector.x) > 0.05f) 
				{ 
					Vector3 temp = transform.localScale;

					int currentDirectionVelocity = (int)Mathf.Sign (moveVector.x);

					// lossyScale is compared so the facing is right even when a parent has a
					// negative X scale.
					if (currentDirectionVelocity != Mathf.Sign (transform.lossyScale.x)) { //This fixes the issue where scale is positive or negative depending on parent set up.

						temp.x = temp.x * -1;
						transform.localScale = temp;
					}
				}
				if (!m_walking) {
					character.AnimationSide ("characterWalkSide", 1, avatarWalkAnimationSpeed);
					m_walking = true;
				}
				// The last position is updated only when movement happened, so slow creep below
				// the threshold still adds up against the old position.
				m_lastPosition = newPosition;
			}
	
			else 
			{
				if (m_walking) {
					character.AnimationSide("characterIdleSide", 1, 1f);

					m_walking = false;
				}
			}
		}
	}
}
