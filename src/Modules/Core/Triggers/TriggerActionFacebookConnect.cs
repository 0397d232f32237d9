/*
 * Grants the Facebook connect reward. A first connection latches a pending flag, and the reward is
 * paid only while the map is active and the account connected, so a connection made elsewhere is
 * paid on a later map opening.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Modules.Core.Triggers {
    public class TriggerActionFacebookConnect: MonoBehaviour, ITriggerEvent, ITriggerCondition, ITriggerAction
    {
        bool isRewardRequired;
        
        public object Data { get; private set;}
        public void AddListner(Action action)
        {
            App.OnFacebookConnected += (isFirstConnection) =>
            {
                Data = isFirstConnection;
                action();
            };
            App.OnMapOpening += () => 
            {
                Data = null;
                action();
            };
        }

        public bool Check(Trigger trigger, ITriggerEvent triggerEvent)
        {
            // Data is null on map opening, so there only the latched flag decides.
            if (triggerEvent.Data != null)
            {
                var isFirstConnection = (bool)triggerEvent.Data;
                if (isFirstConnection)
                    isRewardRequired = true;
            }
            return App.MapManager.IsActive && App.SocialManager.IsConnected && isRewardRequired;
        }

        public void Invoke(Trigger trigger, ITriggerEvent triggerEvent)
        {
            // Sends the same configured item list to the gift task and to reward listeners;
            // clearing the flag stops a repeat payout.
            App.Do(new GiftItemsTask(App.Data.Setting.FacebookConnectReward.Items.ToList(), App.Translate("int_gift_fb_connect")));
            App.OnFacebookConnectReward.Invoke(App.Data.Setting.FacebookConnectReward.Items.ToList());
            isRewardRequired = false;
        }
    }
}
