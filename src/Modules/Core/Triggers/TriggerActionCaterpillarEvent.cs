/*
 * Drives the caterpillar event's map cutscenes. A start event queues the start timeline for the
 * next map opening, and a win latches a flag that, once Invoke runs, queues the win timeline
 * instead. Each handler unsubscribes itself after one run, chaining map opening, cutscene and then
 * either the worm popup or a fade that hides the character.
 */
using System;
using System.Collections;
using System.Linq;
using Spine.Unity;
using UnityEngine;

namespace Modules.Core.Triggers
{
    public class TriggerActionCaterpillarEvent: MonoBehaviour, ITriggerEvent, ITriggerCondition, ITriggerAction
    {
        bool isTimelineRequired;
        GameObject m_Jiro;
        public GameObject Jiro
        {
            get
            {
                if (m_Jiro != null)
                    return m_Jiro;
                // Cached after the first lookup; needs an object named Jiro with at least one
                // child.
                return m_Jiro = GameObject.Find("Jiro").transform.GetChild(0).gameObject;
            }
        }
        SkeletonAnimation m_Skeleton;
        public SkeletonAnimation Skeleton
        {
            get
            {
                if (m_Skeleton != null)
                    return m_Skeleton;
                return m_Skeleton = Jiro.transform.GetChild(0).GetComponent<SkeletonAnimation>();
            }
        }

        public object Data { get; set; }
        /// <summary>
        /// A map opening fires with null Data and an event end fires with the boxed win flag; the
        /// start event skips the trigger and queues the start cutscene directly.
        /// </summary>
        public void AddListner(Action action)
        {
            App.OnMapOpened += () =>
            {
                Data = null;
                action();
            };
            App.OnWormEventEnd += (isWin) =>
            {
                Data = isWin;
                action();
            };
            App.OnWormEventStart += PlayStart;
        }
        public bool Check(Trigger trigger, ITriggerEvent triggerEvent)
        {
            if (triggerEvent.Data != null)
            {
                // A win latches the flag, while a loss leaves any earlier value as it was.
                var isWin = (bool)triggerEvent.Data;
                if (isWin)
                {
                    isTimelineRequired = true;
                }
            }
            else if(Jiro != null) 
            {
                Jiro.SetActive(App.CaterpillerManager.IsActive);
            }
            // Stays true from a win until Invoke clears it.
            return isTimelineRequired;
        }
        public void Invoke(Trigger trigger, ITriggerEvent triggerEvent)
        {
            // Defers the win cutscene to the next map opening instead of playing it now.
            App.OnMapOpened += PlayWinTimeline;
            isTimelineRequired = false;
        }
        void PlayWinTimeline()
        {
            Jiro.SetActive(true);
            var winTimelinePlayable = FindTimelineByQuest("Event_Caterp_Win", false);
            App.CutsceneManager.Play(winTimelinePlayable);
            // Unsubscribing makes the cutscene play once per Invoke; the fade waits for the
            // cutscene to complete.
            App.OnMapOpened -= PlayWinTimeline;
            App.OnCutsceneComplete += DisableJiro;
        }

        void PlayStart()
        {
            App.OnMapOpened += PlayStartTimeline;
        }
        void PlayStartTimeline()
        {
            Jiro.SetActive(true);
            var startTimelinePlayable = FindTimelineByQuest("Event_Caterp_Start", false);
            App.CutsceneManager.Play(startTimelinePlayable);
            App.OnMapOpened -= PlayStartTimeline;
            App.OnCutsceneComplete += ShowWormPopup;
        }
        void ShowWormPopup()
        {
            App.UI.Get<CaterpillarPopup>().Open();
            App.OnCutsceneComplete -= ShowWormPopup;
        }
        void DisableJiro()
        {
            StartCoroutine(StartDisablingJiro());
            App.OnCutsceneComplete -= DisableJiro;
        }
        IEnumerator StartDisablingJiro()
        {
            // Lowers alpha from 1 in steps of 0.1 with 0.05 s between them, about half a second,
            // then hides the character and restores full alpha for its next showing.
            for (float i = 1f; i >= 0f; i -= 0.1f)
            {
                Skeleton.Skeleton.A = i;
                yield return new WaitForSeconds(0.05f);
            }
            Jiro.SetActive(false);
            Skeleton.Skeleton.A = 1f;
            yield return null;
        }

        /// <summary>
        /// Returns the first controller matching both ID and flag, or null if none does; both
        /// callers pass false.
        /// </summary>
        TimelinePlayableController FindTimelineByQuest(string ID, bool isStart)
        {
            var timelinePlayableControllers = FindObjectsOfType<TimelinePlayableController>();
            return timelinePlayableControllers.FirstOrDefault(x => {
                return x.ID == ID && x.IsStart == isStart;
            });
        }
    }
}
