/*
 * While its animator state updates, matches the root to target on x and z only, ignoring rotation,
 * between normalized times 0.11 and 0.4.
 */
using UnityEngine;

public class CharacterMoveBehaviour : StateMachineBehaviour
{
	public Vector3 target;

	public float slideMatchTargetStart = 0.11f;
	public float slideMatchTargetStop = 0.4f;
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.MatchTarget(target, new Quaternion(), AvatarTarget.Root,
							 new MatchTargetWeightMask(new Vector3(1, 0, 1), 0),
							 slideMatchTargetStart, slideMatchTargetStop);
	}
}
