/*
 * Timeline clip asset for one camera shot. Creating its playable builds a behaviour from the
 * serialized Template and binds the exposed follow target through the graph's resolver. In edit
 * mode it registers the main camera's position and orthographic size as driven properties, so
 * Timeline preview can restore them.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Mouse
{
    public class CameraShot : PlayableAsset, IPropertyPreview
    {
        public ExposedReference<Transform> FollowTarget;

        public CameraShotPlayable Template = new CameraShotPlayable();

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<CameraShotPlayable>.Create(graph, Template);
            var cameraShotPlayable = playable.GetBehaviour();
            // The exposed reference is resolved per graph, so the bound transform comes from the
            // director's bindings and not from the template.
            cameraShotPlayable.FollowTarget = FollowTarget.Resolve(graph.GetResolver());
            return playable;
        }

        public void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            // Registration happens only outside play mode, where the mixer's writes to the camera
            // would otherwise persist in the scene.
            if (!Application.isPlaying)
            {
                var camera = Camera.main;
                driver.AddFromName<Transform>(camera.gameObject, "m_LocalPosition.x");
                driver.AddFromName<Transform>(camera.gameObject, "m_LocalPosition.y");
                driver.AddFromName<Transform>(camera.gameObject, "m_LocalPosition.z");
                driver.AddFromName<Camera>(camera.gameObject, "orthographic size");
            }
        }
    }
}
