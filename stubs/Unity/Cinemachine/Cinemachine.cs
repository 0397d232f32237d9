// Stand-in for Cinemachine: CinemachineBrain, CinemachineVirtualCamera(Base), LensSettings,
// CameraState, CinemachineCore.Stage, CinemachineComponentBase and CinemachineTransposer (the
// members CinemachineTransposer2D overrides or calls). Plain components that keep their values;
// nothing drives the camera.
using UnityEngine;

namespace Cinemachine
{
	public static class CinemachineCore
	{
		public enum Stage { Body, Aim, Noise, Finalize }
	}

	[System.Serializable]
	public struct LensSettings
	{
		public float OrthographicSize;
	}

	public struct CameraState
	{
		public Vector3 ReferenceUp;
		public Vector3 RawPosition;
	}

	public class CinemachineBrain : MonoBehaviour
	{
	}

	public abstract class CinemachineVirtualCameraBase : MonoBehaviour
	{
		public abstract Transform Follow { get; set; }
	}

	public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
	{
		public LensSettings m_Lens = new LensSettings { OrthographicSize = 10f };
		Transform m_Follow;
		public override Transform Follow { get { return m_Follow; } set { m_Follow = value; } }
	}

	public abstract class CinemachineComponentBase : MonoBehaviour
	{
		public CinemachineVirtualCameraBase VirtualCamera { get { return GetComponentInParent<CinemachineVirtualCameraBase>(); } }
		public Transform FollowTarget { get { var v = VirtualCamera; return v == null ? null : v.Follow; } }
		public abstract bool IsValid { get; }
		public abstract CinemachineCore.Stage Stage { get; }
		public abstract void MutateCameraState(ref CameraState curState, float deltaTime);
	}

	/// <summary>Follows the target at m_FollowOffset in world space, without damping.</summary>
	public class CinemachineTransposer : CinemachineComponentBase
	{
		public Vector3 m_FollowOffset = Vector3.back * 10f;

		public override bool IsValid { get { return enabled && FollowTarget != null; } }
		public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Body; } }
		public Vector3 EffectiveOffset { get { return m_FollowOffset; } }

		/// <summary>
		/// Empty in this stub; in Cinemachine it resets the previous-frame target state that
		/// damping works from.
		/// </summary>
		protected void InitPrevFrameStateInfo(ref CameraState curState, float deltaTime) { }

		protected void TrackTarget(float deltaTime, Vector3 up, Vector3 desiredCameraOffset, out Vector3 outTargetPosition, out Quaternion outTargetOrient)
		{
			outTargetPosition = FollowTarget != null ? FollowTarget.position : Vector3.zero;
			// Always identity here, so the offset stays in world space; Cinemachine's default
			// binding mode turns the offset with the target's rotation.
			outTargetOrient = Quaternion.identity;
		}

		public override void MutateCameraState(ref CameraState curState, float deltaTime)
		{
			if (!IsValid) return;
			Vector3 pos;
			Quaternion orient;
			TrackTarget(deltaTime, curState.ReferenceUp, EffectiveOffset, out pos, out orient);
			curState.RawPosition = pos + orient * EffectiveOffset;
			curState.ReferenceUp = orient * Vector3.up;
		}
	}
}
