// Stand-in for UnityEngine.Avatar, AvatarTarget, MatchTargetWeightMask and StateMachineBehaviour.
namespace UnityEngine
{
	public class Avatar : Object
	{
		/// <summary>
		/// Always true here; in Unity an avatar that is not set up correctly gives false.
		/// </summary>
		public bool isValid { get { return true; } }
	}

	public enum AvatarTarget { Root, Body, LeftFoot, RightFoot, LeftHand, RightHand }

	public struct MatchTargetWeightMask
	{
		public Vector3 positionXYZWeight;
		public float rotationWeight;
		public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight)
		{
			this.positionXYZWeight = positionXYZWeight; this.rotationWeight = rotationWeight;
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}
