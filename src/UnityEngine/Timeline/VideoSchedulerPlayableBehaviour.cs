/*
 * Mixer for video clips that stops or prepares each clip's video from the director time. It walks
 * the clip list alongside the playable inputs by position, so the input order must match the clip
 * order given by the track.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public sealed class VideoSchedulerPlayableBehaviour : PlayableBehaviour
    {
        private IEnumerable<TimelineClip> m_Clips;
        private PlayableDirector m_Director;

        internal PlayableDirector director
        {
            get
            {
                return m_Director;
            }
            set
            {
                m_Director = value;
            }
        }

        internal IEnumerable<TimelineClip> clips
        {
            get
            {
                return m_Clips;
            }
            set
            {
                m_Clips = value;
            }
        }



        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            // Until the track assigns clips, frames do nothing.
            if (m_Clips == null)
                return;
            int index = 0;
            foreach (var timelineClip in m_Clips)
            {
                var input = (ScriptPlayable<VideoPlayableBehaviour>)playable.GetInput(index);
                var behaviour = input.GetBehaviour();

                if (behaviour != null)
                {
                    // A negative preload time is treated as zero.
                    double preloadTime = Math.Max(0, behaviour.preloadTime);

                    // For a clip starting at 10 with duration 5 and preload 2, video stops at
                    // times up to 8 and from 15 on; between 8 and 15 it is prepared.
                    if (m_Director.time >= timelineClip.start + timelineClip.duration || m_Director.time <= timelineClip.start - preloadTime)
                    {
                        behaviour.StopVideo();
                    }
                    else if (m_Director.time > (timelineClip.start - preloadTime))
                    {
                        behaviour.PrepareVideo();
                    }
                }
                index++;
            }
        }


    }
}
