/*
 * Runs two kinds of cutscene, each with its own queue and coroutine: prepared timelines, and
 * scripted action lists built from data. Play only enqueues, and starts the coroutine only when
 * none is running for that queue, so cutscenes requested during a run play back to back. Both
 * coroutines hold IsTimelinePlaying for their whole run, which also stops camera scrolling on the
 * map, and raise the cutscene begin and complete events around it. The timeline coroutine waits
 * while that flag is set, so a timeline never starts over a running action cutscene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CutsceneManager : MonoBehaviour
{
    bool isTimelinePlaying = false;
    public bool IsTimelinePlaying
    {
        get { return isTimelinePlaying;}
        // Scrolling is set to the inverse of this flag. The camera update is skipped when no map
        // or touch control exists, but the flag itself is still set.
        private set {
            isTimelinePlaying = value;
            if(App.MapManager == null)
                return;
            if(App.MapManager.CameraTouchControl == null)
                return;
            App.MapManager.CameraTouchControl.IsScrollActive = !value;
        }
    }
    public string LastQuestId = string.Empty;
    private Queue<TimelinePlayableController> timelineQueue = new Queue<TimelinePlayableController>();
    bool isTimelineQueueRunning = false;
    public void Play(TimelinePlayableController timeline)
    {
        if (App.Config.NoCutscenes) { return; }

        if (timeline == null)
            return;
        // Overwritten on every call, so when several timelines queue up, the reward step after the
        // run uses the last one enqueued.
        LastQuestId = timeline.ID;
        timeline.Fill();
        timelineQueue.Enqueue(timeline);
        if (isTimelineQueueRunning == false)
        {
            isTimelineQueueRunning = true;
            StartCoroutine(PlayTimelineCoroutine());
        }
    }

    private IEnumerator PlayTimelineCoroutine()
    {
        // Waits until no popup is open and no scripted cutscene runs, so the cutscene never starts
        // under a dialog.
        while (App.UI.GetTopmostPopup() != null || IsTimelinePlaying)
            yield return null;
        App.Log(this, "PlayTimelineCoroutine#Start");
        IsTimelinePlaying = true;
        // Each panel is hidden with this manager as the requester, and ResetAll(this) at the end
        // withdraws these requests.
        App.UI.Get<LifePanel>().Require(this, -1); //hide
        App.UI.Get<CoinPanel>().Require(this, -1);
        App.UI.Get<ScorePanel>().Require(this, -1);
        App.UI.Get<SettingsPanel>().Require(this, -1);
        App.UI.Get<QuestsPanel>().Require(this, -1);
        App.UI.Get<StartPanel>().Require(this, -1);
        App.UI.Get<OfferPanel>().Require(this, -1);
        App.UI.Get<StrongboxPanel>().Require(this, -1);
        App.UI.Get<DailyPanel>().Require(this, -1);
        App.MapManager.CameraTouchControl.StopAllCoroutines();//Отключим инерцию
        App.MapManager.CameraTouchControl.ResetZoomToDefault();//Сбросим до дефолтного
        App.OnCutsceneBegin.Invoke();
        while (timelineQueue.Count > 0)
        {
            TimelinePlayableController timeline = timelineQueue.Dequeue();
            timeline.PlayableDirector.Play();
            // A timeline counts as started once its time leaves 0 and as finished once its time
            // returns to 0.
            while (timeline.PlayableDirector.time == 0)
                yield return null;
            while (timeline.PlayableDirector.time != 0)
                yield return null;
        }
        // Cleared before the reward popup. From here on, a Play call starts a new coroutine, which
        // then waits for IsTimelinePlaying to drop.
        isTimelineQueueRunning = false;

        var currentQuest = App.User.Quests.FirstOrDefault(x => x.ID == LastQuestId);
        if (currentQuest != null)
        {
            if (currentQuest.Reward.Length > 0)
            {
                string descText = string.Empty;
                // Small, Medium and Large each pick a text; None leaves the description empty.
                if (currentQuest.RewardType == Database.Quest.QuestRewardType.Small)
                {
                    descText = App.Translate("int_gift_half_day");
                }
                if (currentQuest.RewardType == Database.Quest.QuestRewardType.Medium)
                {
                    descText = App.Translate("int_gift_day");
                }
                if (currentQuest.RewardType == Database.Quest.QuestRewardType.Large)
                {
                    descText = App.Translate("int_gift_story_finish");
                }
                App.UI.OpenPopup<GiftPopup>()
                .SetItems(currentQuest.Reward.ToList())
                .SetDescriptionText(descText);
                // Keeps the cutscene state until every popup has closed.
                while (App.UI.GetTopmostPopup() != null)
                    yield return null;
            }
        }

        App.UI.ResetAll(this);
        IsTimelinePlaying = false;
        App.Log(this, "PlayTimelineCoroutine#Complete");
        App.OnCutsceneComplete.Invoke();
    }
    private Queue<ICutscenePlayback> queue = new Queue<ICutscenePlayback>();
    bool isActionQueueRunning = false;
    public void Play(List<Database.CutsceneAction> actions, bool enqueue = false)
    {
        //Если корутина очереди ещё не идёт, её надо запустить
        bool weHereFirst = !isActionQueueRunning;
        //конец

        foreach (var act in actions)
        {
            // Action names that have no case are skipped without error.
            switch(act.Action)
            {
                case "Position" : queue.Enqueue(new Position() { Object =act.Object,Point = act.Arg3 });break;
                case "Move": queue.Enqueue(new Move() { Object =act.Object,Point = act.Arg3 });break;
                case "Dialog": queue.Enqueue(new Dialog() {DialogID = act.Arg2});break;
                case "Start": queue.Enqueue(new Start());break;
                case "Restore": 
                    bool needFocus = string.IsNullOrEmpty(act.Arg2);
                    queue.Enqueue(new Restore() {DecorID = act.Object ,AutoFocus = needFocus});
                break;
                case "Focus":
                    List<string> objectsId;
                    // Focus targets are Object followed by the ';'-separated IDs in Arg2; for
                    // example, Object "a" with Arg2 "b;c" gives a, b, c.
                    objectsId = new List<string>() {act.Object};
                    if (!string.IsNullOrEmpty(act.Arg2))
                    {
                        objectsId.AddRange(act.Arg2.Split(';'));                    
                    }
                    queue.Enqueue(new Focus() {ObjectsID = objectsId.ToArray() });
                break;
                case "Matte":queue.Enqueue(new Matte(true));break;
                case "Play":queue.Enqueue(new Playback() { ObjectID = act.Object, AnimationName = act.Arg1 });break;
                // Arg2 must be a float string with a dot; a bad value makes float.Parse throw before
                // any later action is queued.
                case "Delay":queue.Enqueue(new Delay() {Timeout = float.Parse(act.Arg2, System.Globalization.CultureInfo.InvariantCulture)});break;
                case "GiftHalfDay": case "GiftDay": case "GiftStoryFinish": // the quest's reward, set on the popup by QuestCompleteTask
                case "Gift":queue.Enqueue(new Gift());break;
            }
        }
        //Если это была первая экшена при пустой очереди надо запустить корутину
        if (queue.Count == 0)
            return;
        if (weHereFirst)
        {
            isActionQueueRunning = true;
            StartCoroutine(PlayCoroutine());
        }
        //конец
    }
    /// <summary>
    /// Each step's Play enumerator is yielded, so Unity runs it to the end before the next step is
    /// dequeued. Steps enqueued in the meantime play in the same run.
    /// </summary>
    private IEnumerator PlayCoroutine()
    {
        App.Log(this, "PlayCoroutine#start");
        IsTimelinePlaying = true;
        App.OnCutsceneBegin.Invoke();
        yield return new Matte(true).Play(); //Show Matte
        while (queue.Count > 0)
        {
            yield return queue.Dequeue().Play();
        }
        // Cleared as soon as the queue drains, so a Play call during the closing steps below
        // starts a second coroutine.
        isActionQueueRunning = false;
        yield return new Focus().Play(); //Reset focus and matte
        yield return new Matte(false).Play(); //Hide Matte
        yield return new WaitForSeconds(0.5f);

        IsTimelinePlaying = false;
        App.OnCutsceneComplete.Invoke(); //Allow scripts to run
        App.Log(this, "PlayCoroutine#finish");

    }
}
