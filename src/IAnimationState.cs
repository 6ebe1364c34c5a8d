using UnityEngine;

/// <summary>
/// One state of an animation state machine, with speed and blend weight.
/// </summary>
public interface IAnimationState
{	
	void Enable(bool enable);
	void Clear();
	IAnimationState PeekNextState();
	string GetName();
	float GetSpeed();
	void SetSpeed(float s);
	float GetBlendDurationFrom(IAnimationState prev);

	// use this to update the state machine of this animation state
	IAnimationState UpdateState(float dt);
	
	void ClearWeight();
        
	void AddWeight(float weight);
}
