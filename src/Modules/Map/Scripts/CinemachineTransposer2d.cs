/*
 * Moves the 2D map camera as a Cinemachine transposer. When the follow target carries a
 * MapObjectStateble, its FocusPointLocal replaces the x and y of the follow offset; the tracked
 * position is then pinned to z = -200 and, when the map manager's touch control exists, pushed
 * back by the bounds offset it computes for that position and zoom.
 */
using Cinemachine;
using UnityEngine;

namespace Modules.Map.Scripts {
    public class CinemachineTransposer2D : CinemachineTransposer {
        private MapObjectStateble stateble;
        public override void MutateCameraState (ref CameraState curState, float deltaTime) {
            InitPrevFrameStateInfo (ref curState, deltaTime);
            if (IsValid) {
                
                if (FollowTarget != null) {
                    // The field keeps its value between frames, so when FollowTarget is null the
                    // zoom choice below uses whatever was found last.
                    stateble = FollowTarget.GetComponent<MapObjectStateble>();
                    if (stateble != null) { m_FollowOffset = new Vector3(stateble.FocusPointLocal.x, stateble.FocusPointLocal.y,m_FollowOffset.z); }
                }

                Vector3 pos;
                Quaternion orient;
                var offset = EffectiveOffset;
                TrackTarget (deltaTime, curState.ReferenceUp, offset, out pos, out orient);
                var newCamPos = pos + (orient * offset);
                newCamPos.z = -200;
                
                if (App.MapManager && App.MapManager.CameraTouchControl) {
                    var cam = VirtualCamera.GetComponent<CinemachineVirtualCamera>();
                    // Targets with a MapObjectStateble force the default zoom; other targets keep
                    // the lens size unchanged.
                    cam.m_Lens.OrthographicSize = stateble == null ? cam.m_Lens.OrthographicSize : App.MapManager.CameraTouchControl.ZoomDefaultScale;
                    Vector2 boundsOffset = App.MapManager.CameraTouchControl.CalculateBoundsOffset(newCamPos, cam.m_Lens.OrthographicSize);
                    newCamPos -= new Vector3(boundsOffset.x, boundsOffset.y, 0);
                }
                
                curState.RawPosition = newCamPos;
                curState.ReferenceUp = orient * Vector3.up;
            }
        }
    }
}
