/*
 * Per-user quest progress record that stores only an ID and a state; the other quest data is
 * looked up by ID in the shared quest table on each access. Depth follows the chain of first
 * predecessors through the user's own quest list.
 */
using System.Linq;
using static Database;

/// <summary>
/// Calss represents quest objectives for the user
/// </summary>
[System.Serializable]
public class UserQuest
{
    /// <summary>
    /// Uniq id in string
    /// </summary>
    public string ID;

    #region State
    public enum QuestState
    {
        Unstarted,
        Started,
        Completed
    }
    public QuestState State;
    #endregion

    public UserQuest()
    {

    }

    #region InventoryData
    Quest Source
    {
        get
        {
            // Searched again on every access; a missing ID is logged and null is returned.
            var source = App.Data.Quests.Find((x) => x.ID == ID);
            if (source == null)
            {
                App.LogException(this, "Quest with ID " + ID + " not found inf Database");
            }
            return source;
        }
    }
    public string Title => "qt_" + ID; //lca key
    public int Cost => Source.Cost;
    public string Prev => Source.Previous.Length > 0 ? Source.Previous[0] : null;
    public Quantity[] Reward => Source.Reward;
    public Quest.QuestRewardType RewardType => Source.RewardType;
    public bool IsDayEnd => Source.IsDayEnd;
    public bool IsDayMidpoint => Source.IsDayMidpoint;
    public string Decor => Source.Decor;
    /// <summary>
    /// Example: a quest whose predecessor has no predecessor gets 1. First throws if that
    /// predecessor is not in the user's list.
    /// </summary>
    public int Depth => Prev == null ? 0 : App.User.Quests.First(q => q.ID == Prev).Depth + 1;
    #endregion
}
