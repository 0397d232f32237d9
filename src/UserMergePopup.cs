/*
 * Asks the user to choose between two AppUser saves and shows the level and coins of each. Open
 * stores both saves, clears Result, fills the texts and opens the popup. Each choose method sets
 * Result to one save and closes, so the caller reads Result after the popup closes.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class UserMergePopup : BasePopup
{
    public AppUser Result { get; private set; }
        
    [SerializeField] private TextMeshProUGUI m_PrevLevelText;
    [SerializeField] private TextMeshProUGUI m_PrevCoinsText;
    [SerializeField] private TextMeshProUGUI m_CurrentLevelText;
    [SerializeField] private TextMeshProUGUI m_CurrentCoinsText;

    private AppUser left, right;
    
    public UserMergePopup Open(AppUser left, AppUser right)
    {
        if (left == null) throw new ArgumentNullException(nameof(left));
        if (right == null) throw new ArgumentNullException(nameof(right));
        this.left = left;
        this.right = right;
        // Cleared on each Open so a choice from an earlier showing is not reported again.
        Result = null;
        // The level shown is Progress plus one, so a Progress of 0 displays as "1".
        UpdateSavesInfo(left.Progress + 1, left.NumCoins, right.Progress + 1, right.NumCoins);
        Open(false);
        return this;
    }
    
    private void UpdateSavesInfo(int prevLevel, int prevCoins, int curLevel, int curCoins)
    {
        m_PrevLevelText.text = prevLevel.ToString();
        m_PrevCoinsText.text = prevCoins.ToString();
        m_CurrentLevelText.text = curLevel.ToString();
        m_CurrentCoinsText.text = curCoins.ToString();
    }

    protected override IEnumerator Show()
    {
        App.Audio.Play(Sound.clickfx, 0.070f);
        // The show and hide sounds play at the start, and the transition then waits for the named
        // animation to complete.
        yield return PlayAndWaitForComplete("Show");
    }

    protected override IEnumerator Hide()
    {
        App.Audio.Play(Sound.clickfx, 0.070f);
        yield return PlayAndWaitForComplete("Hide");
    }
        
    public void ChoosePreviousSave()
    {
        Result = left;
        Close();
    }

    public void ChooseCurrentSave()
    {
        Result = right;
        Close();
    }
}
