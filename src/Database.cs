/*
 * Holds the game's authored data as a single Unity asset: levels, locales, products, quests,
 * dialogs, decor, ads, offers and global settings. The nested serializable classes describe
 * individual records, which the managers read to check conditions, play cutscenes and pay daily
 * rewards. Locale lookups go through a dictionary that is built lazily on first use and kept out
 * of serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Database", menuName = "Database")]
public class Database : ScriptableObject
{
    public LevelInfo[] Levels;
    public Locale[] Locales;
    public AppProduct[] Products;
    public List<Quest> Quests;
    public List<DialogInfo> Dialogs;
    public List<Decor> Decors;
    public List<Advertise> Advertices;
    public List<Offer> Offers;
    
    public Settings Setting;

    /// <summary>
    /// Not serialized, so it is rebuilt from Locales on the first lookup after load. Changes to
    /// Locales made after that are not seen.
    /// </summary>
    [NonSerialized] public Dictionary<string, Locale> LocalesCache;

    /// <summary>
    /// Return locale information
    /// </summary>
    public Locale GetLocale(string key)
    {
        if (key == null)
            return null;
        if (key == string.Empty)
            return null;

        if (LocalesCache == null)
        {
            LocalesCache = new Dictionary<string, Locale>();
            foreach (var it in this.Locales)
            {
                // On duplicate ids the first entry is kept and the rest are logged.
                if (!LocalesCache.ContainsKey(it.id))
                {
                    LocalesCache[it.id] = it;
                }
                else
                {
                    App.LogException(this, "Locales has dublicate with id :" + it.id);
                }
            }
        }
        return LocalesCache.ContainsKey(key) ? LocalesCache[key] : null;
    }

    [Serializable]
    public class Settings
    {
        public string Version;

        public int LifeTimeout;

        public int LifeUnlimTimeout;

        public int OfferCooldown;

        public int LifeLimit;

        public int RewardCoins;

        public int RewardCoinsDanger;

        public int DisableSuperGameBefore;

        public int Booster1AfterLevel;

        public int Booster2AfterLevel;

        public int Booster3AfterLevel;

        public ListItems FacebookConnectReward;

        public int DailyBonusLevel;

        /// <summary>
        /// The daily bonus indexes this as Presets[preset].Days[day].Items, with day running from 0
        /// to 6.
        /// </summary>
        public DailyReward DailyRewards;

        public CaterpillerManager.Config WormConfig;

        public int StrongboxMinProgress;
        
        public int StrongboxMinCoins;
        
        public int StrongboxMaxCoins;
        
        public int StrongboxBuyTimeout;
        
        public int StrongboxBuyCooldown;
        
        public int StrongboxMissCooldown;

        public AppProduct StrongboxProduct;

        public float StrongboxMultiplier = 8;
        
        [Serializable]
        public class DailyReward
        {
            public DailyRewardPreset[] Presets;
        }
        
        [Serializable]
        public class DailyRewardPreset
        {
            public ListItems[] Days;
        }

        [Serializable]
        public class ListItems
        {
            public Quantity[] Items;
        }
        
    }

    [Serializable]
    public class Locale
    {
        public string id;

        public string ru;

        public string en;

        public string fr;

        public string de;

        public string it;

        /// <summary>
        /// Expects upper-case codes; any other value, including lower case, returns the id itself.
        /// </summary>
        public string GetByLang(string lang)
        {
            switch (lang)
            {
                case "EN": return en;
                case "RU": return ru;
                case "FR": return fr;
                case "DE": return de;
                case "IT": return it;
            }

            return id;
        }
    }

    [Serializable]
    public class Quest
    {
        public string ID;

        public string[] Previous;

        public Quantity[] Reward;

        public QuestRewardType RewardType = QuestRewardType.None;

        public int Cost = 0;

        public string Decor;

        public List<CutsceneAction> CutsceneBegin = new List<CutsceneAction>();

        public List<CutsceneAction> CutsceneEnd = new List<CutsceneAction>();

        /// <summary>
        /// Medium and Large rewards end a day, Small marks its midpoint, and None is neither.
        /// </summary>
        public bool IsDayEnd
        {
            get
            {
                return
                    RewardType == QuestRewardType.Medium 
                    || RewardType == QuestRewardType.Large;
            }
        }

        public bool IsDayMidpoint
        {
            get
            {
                return
                    RewardType == QuestRewardType.Small;
            }
        }

        public enum QuestRewardType
        {
            None,
            Small,
            Medium,
            Large
        }
    }

    [Serializable]
    public class Decor
    {
        public string ID;
    }

    /// <summary>
    /// One step of a scripted cutscene. Action picks the step type, and the meaning of the
    /// arguments depends on it: Arg3 is the target point for Position and Move; Arg2 is the dialog
    /// ID, the delay in seconds, the extra focus IDs, or, for Restore, a flag that turns off auto
    /// focus when set; Arg1 is the animation name.
    /// </summary>
    [Serializable]
    public class CutsceneAction
    {
        public string Object;

        public string Action;

        public string Arg1;

        public string Arg2;

        public string Arg3;
    }

    [Serializable]
    public class Offer
    {
        public string ID;
        public int Discount;
        public float Duration;
        public float Cooldown;
        public AppProduct Product;
        public List<Condition> Conditions;
    }

    [Serializable]
    public class Advertise
    {
        /// <summary>
        /// Left out of the asset, so it only holds values assigned at run time.
        /// </summary>
        [NonSerialized]
        public string ConditionKey;
        public string Placement;
        public bool Cooldownable;
        public float Cooldown;
        public float CooldownOther;
        public float Limit;

        public List<Condition> Conditions;
    }

    [Serializable]
    public class Condition
    {
        public string ID;
        public List<Term> Terms;
        /// <summary>
        /// A percent chance, applied only when an ad checks this condition; zero or less means
        /// always.
        /// </summary>
        public int Сhance;
        
        [Serializable]
        public struct Term
        {
            public string Param;
            public string Operator;
            /// <summary>
            /// An int, compared with the parameter as a float.
            /// </summary>
            public int Value;
        }

        /// <summary>
        /// Copies the term list into a new list. Term is a struct, so the copies are independent of
        /// the original's terms. Throws if Terms is null.
        /// </summary>
        public Condition Clone()
        {
            var condition = new Condition();
            condition.ID = ID;
            condition.Terms = Terms.ToList();
            condition.Сhance = Сhance;
            return condition;
        }
    }
}
