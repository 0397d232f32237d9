/*
 * On each map opening, starts the first quest if it is still unstarted, grants the starting coins
 * and announces both changes.
 */
using System;
using UnityEngine;

namespace Modules.Core.Triggers {
    public class TriggerEntrance: MonoBehaviour, ITriggerEvent, ITriggerCondition, ITriggerAction
    {
        public object Data { get; private set;}
        public void AddListner(Action action)
        {
            App.OnMapOpened += action;
        }
        public bool Check(Trigger trigger, ITriggerEvent triggerEvent) => App.User.Quests[0].State.Equals(UserQuest.QuestState.Unstarted);

        public void Invoke(Trigger trigger, ITriggerEvent triggerEvent)
        {
            // Assigns rather than adds, replacing any balance; the started state makes Check fail
            // afterward.
            App.User.NumCoins = 1000;
            App.User.Quests[0].State = UserQuest.QuestState.Started;
            App.OnQuestChange.Invoke(App.User.Quests[0]);
            App.OnPresent.Invoke(UserPresent.Initial1000);
        }
    }
}
