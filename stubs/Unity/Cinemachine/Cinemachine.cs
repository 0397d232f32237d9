// Stand-in for Cinemachine: CinemachineBrain, CinemachineVirtualCamera(Base), LensSettings,
// CameraState, CinemachineCore.Stage, CinemachineComponentBase and CinemachineTransposer (the
// members CinemachineTransposer2D overrides or calls). Plain components that keep their values;
// nothing blends cameras.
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
		public float FieldOfView, OrthographicSize, NearClipPlane, FarClipPlane, Dutch;
		public static LensSettings Default { get { return new LensSettings { FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f }; } }
	}

	public struct CameraState
	{
		public LensSettings Lens;
		public Vector3 ReferenceUp;
		public Vector3 RawPosition;
		public Quaternion RawOrientation;
	}

	public class CinemachineBrain : MonoBehaviour
	{
	}

	public abstract class CinemachineVirtualCameraBase : MonoBehaviour
	{
		public int m_Priority = 10;
		public int Priority { get { return m_Priority; } set { m_Priority = value; } }
		public abstract Transform Follow { get; set; }
		public abstract Transform LookAt { get; set; }
	}

	public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
	{
		public LensSettings m_Lens = LensSettings.Default;
		Transform m_Follow, m_LookAt;
		public override Transform Follow { get { return m_Follow; } set { m_Follow = value; } }
		public override Transform LookAt { get { return m_LookAt; } set { m_LookAt = value; } }
		public T GetCinemachineComponent<T>() where T : CinemachineComponentBase { return GetComponentInChildren<T>(true); }
	}

	public abstract class CinemachineComponentBase : MonoBehaviour
	{
		public CinemachineVirtualCameraBase VirtualCamera { get { return GetComponentInParent<CinemachineVirtualCameraBase>(); } }
		public Transform FollowTarget { get { var v = VirtualCamera; return v == null ? null : v.Follow; } }
		public Transform LookAtTarget { get { var v = VirtualCamera; return v == null ? null : v.LookAt; } }
		public abstract bool IsValid { get; }
		public abstract CinemachineCore.Stage Stage { get; }
		public abstract void MutateCameraState(ref CameraState curState, float deltaTime);
	}

	/// <summary>Follows the target at m_FollowOffset in world space, without damping.</summary>
	public class CinemachineTransposer : CinemachineComponentBase
	{
		public Vector3 m_FollowOffset = Vector3.back * 10f;
		public float m_XDamping = 1f, m_YDamping = 1f, m_ZDamping = 1f;

		public override bool IsValid { get { return enabled && FollowTarget != null; } }
		public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Body; } }
		public Vector3 EffectiveOffset { get { return m_FollowOffset; } }

		protected void InitPrevFrameStateInfo(ref CameraState curState, float deltaTime) { }

		protected void TrackTarget(float deltaTime, Vector3 up, Vector3 desiredCameraOffset, out Vector3 outTargetPosition, out Quaternion outTargetOrient)
		{
			outTargetPosition = FollowTarget != null ? FollowTarget.position : Vector3.zero;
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
