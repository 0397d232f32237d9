/*
 * Runs the strongbox state machine stored on the user. The box stays Disabled until progress
 * reaches a minimum, then turns Open, where level wins fill it with coins and it can be bought.
 * Open turns Missed when the buy timeout passes, and Missed or Bought return to Open after their
 * cooldowns. Transitions are checked by Refresh on map opening; each one stamps the server
 * timestamp and saves. The award from the last win waits in m_DisplayAward until WinLevel shows it
 * or the map opens.
 */
using System.Collections;
using UnityEngine;

public class StrongboxManager : MonoBehaviour
{
    public enum State
    {
        Disabled,
        Missed,
        Bought,
        Open
    }

    /// <summary>
    /// Coins added by the last level win; WinLevel shows them, and they are cleared on map opening
    /// or after display.
    /// </summary>
    private int m_DisplayAward;

    private void Start()
    {
        App.OnMapOpening += OnMapOpening;
        App.OnLevelWin += OnLevelWin;
        App.OnLevelOpening += OnLevelOpening;
    }

    private void ChangeState(State state)
    {
        // Same-state requests are ignored, so a repeated transition does not reset the timestamp
        // that drives the timers.
        if (App.User.StrongboxState == state)
        {
            App.LogWarning(this, "trying to change to the same state {0}", state);
            return;
        }

        App.Log(this, "changing player state from {0} to {1}, timestamp {2}", App.User.StrongboxState, state, App.ServerManager.Timestamp);
        App.User.StrongboxState = state;
        App.User.StrongboxTimestamp = App.ServerManager.Timestamp;
        App.OnStrongboxStateChanged.Invoke();
        App.Do(new SaveTask());
    }

    private void OnLevelWin()
    {
        if (App.User.StrongboxState == State.Open)
        {
            // The award is the reward times the multiplier, rounded up and capped by the room
            // left. With reward 10, multiplier 1.5 and 95 of 100 coins held, ceil(15) = 15 is
            // capped to 5.
            int delta = App.Data.Setting.StrongboxMaxCoins - App.User.NumStrongboxCoins;
            m_DisplayAward = Mathf.Min(Mathf.CeilToInt(App.LevelManager.CoinsReward * App.Data.Setting.StrongboxMultiplier), delta);
            // A full box yields zero, which skips the event and the save.
            if (m_DisplayAward == 0)
            {
                App.Log(this, "level won, but strongbox already full");
                return;
            }
            App.Log(this, "level won, level reward {0} x {1} = {2} added to strongbox (max {3})", App.LevelManager.CoinsReward, App.Data.Setting.StrongboxMultiplier, m_DisplayAward, App.Data.Setting.StrongboxMaxCoins);
            App.User.NumStrongboxCoins += m_DisplayAward;
            App.OnStrongboxCoinAwarded.Invoke(m_DisplayAward);
            App.Do(new SaveTask());
        }
        else
        {
            m_DisplayAward = 0;
            App.Log(this, "strongbox award not granted, state {0}", App.User.StrongboxState);
        }
    }

    private void OnMapOpening()
    {
        m_DisplayAward = 0;
        Refresh();
    }

    public void Refresh()
    {
        // Without server authorization, nothing is re-evaluated and the panel is not updated.
        if (!App.ServerManager.Authorized)
        {
            App.Log(this, "refersh cancelled, not authorized");
            return;
        }

        // Conditions run before timers, so with a positive buy timeout a box that was just enabled
        // gets a fresh timestamp and its timeout starts from now.
        RefreshConditions();
        RefreshTimers();

        App.Log(this, "refresh finished, state {0}", App.User.StrongboxState);
        App.UI.Get<StrongboxPanel>().Require(this, App.User.StrongboxState == State.Open ? 1 : 0);

        // Leaving the Open state also closes the popup if it is showing.
        if (App.User.StrongboxState != State.Open)
        {
            StrongboxPopup popup = App.UI.Get<StrongboxPopup>();
            if (popup.IsShow)
            {
                popup.Close();
            }
        }
    }

    private void RefreshConditions()
    {
        bool isConditionsMet = App.User.Progress >= App.Data.Setting.StrongboxMinProgress;

        if (isConditionsMet && App.User.StrongboxState == State.Disabled)
        {
            App.Log(this, "enabling strongbox");
            ChangeState(State.Open);
        }
        else if (!isConditionsMet && App.User.StrongboxState != State.Disabled)
        {
            App.LogWarning(this, "disabling strongbox");
            ChangeState(State.Disabled);
        }
    }

    private void RefreshTimers()
    {
        switch (App.User.StrongboxState)
        {
            case State.Disabled:
                App.Log(this, "timeouts disabled");
                break;
            case State.Missed:
                RefreshTimeout("miss cooldown", App.Data.Setting.StrongboxMissCooldown, State.Open);
                break;
            case State.Bought:
                RefreshTimeout("buy cooldown", App.Data.Setting.StrongboxBuyCooldown, State.Open);
                break;
            case State.Open:
                RefreshTimeout("buy", App.Data.Setting.StrongboxBuyTimeout, State.Missed);
                break;
        }
    }

    public int GetBuyTimeout()
    {
        if (App.User.StrongboxState == State.Open)
        {
            // Remaining buy time is stamp plus timeout minus now, e.g. 1000 + 3600 - 2000 = 2600.
            // It goes negative once the deadline passes and before Refresh moves the state to
            // Missed.
            return (int)App.User.StrongboxTimestamp + App.Data.Setting.StrongboxBuyTimeout - (int)App.ServerManager.Timestamp;
        }

        App.LogWarning(this, "no buy timeout in state {0}", App.User.StrongboxState);
        return 0;
    }

    private void RefreshTimeout(string name, int value, State destination)
    {
        // The transition fires once stamp plus value is no longer greater than now, so reaching
        // the exact deadline already counts as finished.
        if ((App.User.StrongboxTimestamp + value) > App.ServerManager.Timestamp)
        {
            return;
        }

        App.Log(this, "{0} timeout ({1}) finished:\nprevious timestamp {2:0.00}\ncurrent timestamp {3:0.00}", name, value, App.User.StrongboxTimestamp, App.ServerManager.Timestamp);
        ChangeState(destination);
    }

    public bool CanBuyStrongbox
    {
        get
        {
            return App.User.StrongboxState == State.Open && App.User.NumStrongboxCoins >= App.Data.Setting.StrongboxMinCoins;
        }
    }

    public bool StrongboxFilled
    {
        get
        {
            return App.User.NumStrongboxCoins >= App.Data.Setting.StrongboxMaxCoins;
        }
    }

    public Promise BuyStrongbox()
    {
        // Buying needs the Open state and at least the minimum coin amount; otherwise a rejected
        // promise is returned without starting a purchase.
        if (!CanBuyStrongbox)
        {
            Promise rejected = new Promise();
            rejected.Reject(new System.Exception(string.Format("can't buy strongbox, state {0} coin amount {1}, minimum {2}", App.User.StrongboxState, App.User.NumStrongboxCoins, App.Data.Setting.StrongboxMinCoins)));
            return rejected;
        }

        PurchaseTask task = new PurchaseTask();
        task.Product = App.Data.Setting.StrongboxProduct;

        return App.Do(task)
            .Then(() =>
            {
                // After the purchase, the stored coins move to the user's balance, the box empties
                // and becomes Bought, and Refresh re-evaluates it. The moved coin amount becomes
                // the promise's value.
                int amount = App.User.NumStrongboxCoins;
                App.User.NumCoins += amount;
                App.User.NumStrongboxCoins = 0;
                ChangeState(State.Bought);
                App.OnStrongboxBought.Invoke(amount);
                App.Do(new SaveTask());
                Refresh();
                return amount;
            });
    }

    private void OnLevelOpening()
    {
        // Opening a level sets this manager's requirement on the strongbox panel to 0.
        App.UI.Get<StrongboxPanel>().Require(this, 0);
    }

    public void ShowStrongboxPopup()
    {
        App.UI.OpenPopup<StrongboxPopup>(true);
    }


    public IEnumerator WinLevel()
    {
        // Waits while the win panel is transitioning, then clears the award so it is shown only
        // once.
        if (m_DisplayAward > 0)
        {
            App.UI.Get<StrongboxWinPanel>().Show(m_DisplayAward);
            while (App.UI.Get<StrongboxWinPanel>().IsTransit)
            {
                yield return null;
            }
            m_DisplayAward = 0;
        }
    }
}
