/*
 * Runs in-game dialog scenes in three ways. Play takes a DialogInfo: it shows black strips through
 * MattePanel, spawns character prefabs that slide in, and then advances one phrase per mouse click
 * from Update. It returns a Promise that Close fulfils. PlayDialog runs a coroutine over the
 * pre-placed Characters using CharacterPhraseInfo entries: it highlights each speaker and waits
 * for a click or a skip. A third group of setters (SetCharracter, DialogShow, SetTextPercent,
 * SetDialogScale, MatteValue) places the bubble and actors from scalar values. DialogShow must run
 * before SetTextPercent, because it fills m_currentText.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using static Mouse.DialogBehaviour;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Utils.General;

public class DialogPanel : BasePanel
{
    //                                                              
    //       Fields
    //                                                              

    #region Fields
    [Serializable]
    public class View
    {
        #region Constants
        /// <summary>
        /// The cursor's x offset is mirrored by the speaker's side: it becomes -460 for a left
        /// speaker and +460 for a right speaker, both in DialogShow and in UpdateDialogInfo.
        /// </summary>
        public const float DIALOG_CURSOR_POS_X = 460f;
        /// <summary>
        /// The title's x offset is mirrored the same way: -680 for a left speaker and +680 for a
        /// right one.
        /// </summary>
        public const float DIALOG_TITLE_POS_X = 680f;
        #endregion Constants

        #region Dialog Fields
        [Header("Диалог")]
        public Image imgDialogBody;
        public Image imgDialogСursor;
        
        /// <summary>
        /// The TextWriter on this object is fed by SetTextPercent and by StartWrite in
        /// UpdateDialogInfo.
        /// </summary>
        public TMPro.TextMeshProUGUI textBody;
        public Button btnSkip;
        public Image imgTitle;
        public TMPro.TextMeshProUGUI textTitle;
        /// <summary>
        /// Filled from m_currentText by SetTextBlackScreenPercent, which also uses the reveal
        /// percent as the text alpha.
        /// </summary>
        public TMPro.TextMeshProUGUI textAtBlackScreen;
        #endregion Dialog Fields

        #region Characters Fields
        [Header("Персонажи")]
        public List<GameObject> actors;
        [Header("Персонажи")]
        public List<DialogPanelChar> ActorsPool;
        #endregion Characters Fields
    }
    public View view;
    #endregion Fields

    #region Characters Fields
    [SerializeField]
    private Image m_StripTopImage;
    [SerializeField]
    private Image m_StripBottomImage;
    [SerializeField]
    private Image m_StripBackgroundImage;

    /// <summary>
    /// Scene instances used by the PlayDialog coroutine, the editor preview and the emoji key
    /// checks.
    /// </summary>
    public List<DialogPanelChar> Characters;
    /// <summary>
    /// Gates the click in Update. It is false during transitions and set true when
    /// UpdateDialogInfo's bubble pop-in completes.
    /// </summary>
    private bool isMouseAvailiable;
    /// <summary>
    /// Instances spawned by AddCharacters. Only Purge destroys them.
    /// </summary>
    private List<DialogPanelChar> currentCharacters = new List<DialogPanelChar>();
    /// <summary>
    /// With this default, SetCharracter places a left actor at (-1000 - offsetX, 70) and a right
    /// actor at (1000 + offsetX, 70).
    /// </summary>
    private Vector2 m_defaultCharracterPos = new Vector2(1000f, 70f);

    #region GetSet
    /// <summary>
    /// The setter stores the value and then pushes it to every pool actor through ShowCharracters.
    /// </summary>
    private float ShowCharractersValue
    {
        get
        {
            return m_ShowCharractersValue;
        }
        set
        {
            m_ShowCharractersValue = value;
            ShowCharracters(m_ShowCharractersValue);
        }
    }

    /// <summary>
    /// A value from 0 to 1 sets the y-scale of both letterbox strips and the alpha of the
    /// background strip. For example, 0.5 gives half-height strips and a half-transparent
    /// background.
    /// </summary>
    public float MatteValue
    {
        get
        {
            return m_MatteValue;
        }
        set
        {
            m_MatteValue = value;
            m_StripTopImage.transform.localScale = new Vector2(1f, value);
            m_StripBottomImage.transform.localScale = new Vector2(1f, value);
            m_StripBackgroundImage.color = new Color(1f, 1f, 1f, m_MatteValue);
        }
    }
    #endregion GetSet

    [Range(0f, 1f)][SerializeField]
    private float m_ShowCharractersValue = 0f;
    [Range(0f, 1f)][SerializeField]
    private float m_MatteValue;

    /// <summary>
    /// Compares both strings lowercased and returns true if any entry in Characters lists the key.
    /// The break leaves only the inner loop, but result stays true once set. A null key throws at
    /// key.ToLower().
    /// </summary>
    public bool IsEmojiValid(string key)
    {
        var result = false;
        foreach (DialogPanelChar charraacter in Characters)
        {
            foreach (DialogPanelChar.EmojiSprite emojiSprite in charraacter.EmojiList)
            {
                if (emojiSprite.EmojiKey.ToLower() == key.ToLower())
                {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Same check as IsEmojiValid, but over each character's FXEmojiList on its
    /// DialogPanelCharacterFX.
    /// </summary>
    public bool IsFXEmojiValid(string key)
    {
        var result = false;
        foreach (DialogPanelChar charraacter in Characters)
        {
            foreach (DialogPanelCharacterFX.FXEmoji fXEmoji in charraacter.DialogPanelCharacterFX.FXEmojiList)
            {
                if (fXEmoji.FXEmojiKey.ToLower() == key.ToLower())
                {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns silently if the view or the pool is unassigned. Otherwise it forwards the value with
    /// each pool actor's name.
    /// </summary>
    public void ShowCharracters(float value)
    {
        if (this.view == null || this.view.ActorsPool == null)
        {
            return;
        }
        foreach (DialogPanelChar charracter in this.view.ActorsPool)
        {
            this.ShowCharracter(value, charracter.GetComponent<DialogPanelChar>().СharacterName);
        }
    }

    public void ShowCharracter(float value, DialogPanelChar.Name name)
    {
    }

    /// <summary>
    /// Anchors the named pool actor to the bottom corner of its side and pushes it outward by
    /// offsetX. Right-side actors get x-scale -1, which mirrors them. The tint is reset to white
    /// and the emoji key defaults to "neutral".
    /// </summary>
    public void SetCharracter(bool left, DialogPanelChar.Name name, string emoji = "neutral", float offsetX = 0)
    {
        DialogPanelChar charracter = this.view.ActorsPool.Find(x => x.GetComponent<DialogPanelChar>().СharacterName == name);
        RectTransform rectTransform = charracter.GetComponent<RectTransform>();
        rectTransform.SetAnchor(left ? AnchorPresets.BottomLeft : AnchorPresets.BottomRight);
        rectTransform.anchoredPosition = new Vector2(left ? -m_defaultCharracterPos.x - offsetX : m_defaultCharracterPos.x + offsetX, m_defaultCharracterPos.y);
        rectTransform.localScale = new Vector3(left ? 1f : -1f, 1f, 1f);
        rectTransform.GetComponent<Image>().color = Color.white;
        charracter.GetComponent<DialogPanelChar>().EmojiKey = emoji;
    }

    /// <summary>
    /// The speaker's side is read from the sign of its x-scale, which SetCharracter set: positive
    /// means left. So SetCharracter must run first for this actor.
    /// </summary>
    public void DialogShow(float scaleValue, DialogPanelChar.Name charracterName, string emoji, string textKey)
    {
        DialogPanelChar charracter = this.view.ActorsPool.Find(x => x.GetComponent<DialogPanelChar>().СharacterName == charracterName);
        Boolean isLeft = charracter.transform.localScale.x > 0;
        // Stored for SetTextPercent and SetTextBlackScreenPercent, which reveal this text later.
        m_currentText = App.Translate(textKey);
        charracter.GetComponent<DialogPanelChar>().EmojiKey = emoji;

        var dialogBodySizeDelta = this.view.imgDialogBody.rectTransform.sizeDelta;
        // The pivot sits on the speaker's top corner, and the bubble is offset by half its width.
        // With an 800x300 bubble and a left speaker, the pivot is (0,1) at (-400,300), so it still
        // spans x -400..400. The scale then grows it from the speaker's corner.
        this.view.imgDialogBody.rectTransform.pivot = new Vector2(isLeft ? 0f : 1f, 1f);
        this.view.imgDialogBody.rectTransform.SetAnchor(AnchorPresets.BottomCenter);
        this.view.imgDialogBody.rectTransform.anchoredPosition = new Vector2(isLeft ? -dialogBodySizeDelta.x / 2 : dialogBodySizeDelta.x / 2 , dialogBodySizeDelta.y);
        
        var posTitle = this.view.imgTitle.rectTransform.anchoredPosition;
        this.view.imgTitle.rectTransform.anchoredPosition = new Vector2(isLeft ? -View.DIALOG_TITLE_POS_X : View.DIALOG_TITLE_POS_X, posTitle.y);
        // The title key is "Char" followed by the enum name.
        this.view.textTitle.text = App.Translate("Char" + charracterName);

        var posCursor = this.view.imgDialogСursor.rectTransform.anchoredPosition;
        this.view.imgDialogСursor.rectTransform.anchoredPosition = new Vector2(isLeft ? -View.DIALOG_CURSOR_POS_X : View.DIALOG_CURSOR_POS_X, posCursor.y);
        this.view.imgDialogСursor.transform.localScale = new Vector2(isLeft ? 1 : -1, 1);

        this.view.textBody.text = m_currentText;
        this.view.imgDialogBody.rectTransform.localScale = Vector2.one * scaleValue;

        // Non-speakers get grey level Lerp(1, 0.7, scaleValue). For example, scaleValue 0.5 gives
        // 0.85. The speaker's colour is left as it was.
        float colorUnactual = 0.7f;
        float colorCharOther = Mathf.Lerp(1, colorUnactual, scaleValue);
        this.view.ActorsPool.ForEach(x =>
        {
            if (x.GetComponent<DialogPanelChar>().СharacterName != charracterName)
            {
                x.GetComponent<Image>().color = new Color(colorCharOther, colorCharOther, colorCharOther, 1f);
            }
        });
    }

    public void SetTextPercent(float value)
    {
        // The text is reassigned on every call, so the writer always reveals the latest
        // m_currentText.
        this.view.textBody.GetComponent<TextWriter>().CurrentText = m_currentText;
        this.view.textBody.GetComponent<TextWriter>().Percent = value; 
    }

    public void SetTextBlackScreenPercent(float value)
    {
        this.view.textAtBlackScreen.GetComponent<TextWriter>().CurrentText = m_currentText;
        this.view.textAtBlackScreen.GetComponent<TextWriter>().Percent = value;
        Color color = this.view.textAtBlackScreen.color;
        // The black-screen text fades in together with its reveal, so 0.3 means 30 percent shown
        // at alpha 0.3.
        color.a = value;
        this.view.textAtBlackScreen.color = color;
    }

    public void SetDialogScale(float value)
    {
        this.view.imgDialogBody.transform.localScale = Vector2.one * value;
    }

    /// <summary>
    /// Collapses the bubble, passes 0 to every pool actor and then deactivates the whole panel.
    /// </summary>
    public void ResetAfterTimeline()
    {
        this.SetDialogScale(0f);
        this.ShowCharracters(0f);
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears spawned characters and the dialog state, then finishes at once without animating.
    /// </summary>
    protected override IEnumerator Hide()
    {
        this.Purge();
        yield break;
    }
    #endregion Characters Fields

    //                                                              
    //       Dialog Fields
    //                                                              

    #region Dialog Fields
    private string m_currentText;
    /// <summary>
    /// Set by PlayDialog to the phrase list it is about to play.
    /// </summary>
    public CharacterPhraseInfo[] PhrasesInfo;

    /// <summary>
    /// Destroys the spawned characters and resets the click gate and the phrase index. It
    /// re-enables the bubble at zero scale, so the first shrink in UpdateDialogInfo takes zero
    /// time.
    /// </summary>
    private void Purge()
    {
        foreach (DialogPanelChar character in this.currentCharacters)
        {
            UnityEngine.Object.Destroy(character.gameObject);
        }
        this.currentCharacters.Clear();
        this.isMouseAvailiable = false;
        this.currentPhrase = 0;
        this.view.imgDialogBody.gameObject.SetActive(true);
        this.view.imgDialogBody.rectTransform.localScale = Vector3.zero;
    }

    /// <summary>
    /// The dialog being played. Close passes it to App.UI.OnDialogComplete.
    /// </summary>
    private DialogInfo currentInfo;
    /// <summary>
    /// Index of the next phrase NextPhrase will show. It equals Phrases.Count once all phrases are
    /// shown.
    /// </summary>
    private int currentPhrase;
    /// <summary>
    /// Pending until Close finishes, or until a new Play call interrupts it.
    /// </summary>
    private Promise currentPromise;

    /// <summary>
    /// If a previous dialog is still pending, it is purged and its promise fulfilled before this
    /// one starts. The chain runs strips, then the actors sliding in, then the first phrase, then
    /// enabling clicks.
    /// </summary>
    public Promise Play(DialogInfo info)
    {
        currentInfo = info;
        
        if (currentPromise != null)
        {
            this.Purge();
            currentPromise.Fulfill();
            currentPromise = null;
        }
        BlackStrips(true, () =>
        {
            AddCharacters(currentInfo, () =>
            {
                NextPhrase(() =>
                {
                    isMouseAvailiable = true;
                });
            });
        });
        // The chain above only resumes after BlackStrips' 0.3 s delay, so the new promise is in
        // place before Close can use it.
        currentPromise = new Promise();
        App.UI.Get<DialogPanel>().Require(this, DialogPanel.State.Show);
        // When the promise is fulfilled, the panel's Show requirement is released again.
        currentPromise.Then(() => App.UI.Get<DialogPanel>().Require(this), null);
        return currentPromise;
    }

    /// <summary>
    /// Each actor starts off screen at ±1000 and slides its x to 0 over 0.5 s, with starts
    /// staggered by 0.5 s per index. With three actors, the last starts at 1.0 s. OnComplete fires
    /// when the count of finished slides reaches the actor count.
    /// </summary>
    private void AddCharacters(DialogInfo info, Action OnComplete = null)
    {
        int completedCount = 0;
        for (int i = 0; i < info.Actors.Count; i++)
        {
            var actor = info.Actors[i];
            // If an actor with this name is already spawned, every spawned character is destroyed
            // before the new copy is made.
            if (currentCharacters.Exists(x => x.СharacterName.ToString() == actor.Name))
            {
                this.Purge();
            }
            var character = Instantiate(GetCharacter(actor.Name)).GetComponent<DialogPanelChar>();
            RectTransform rect = character.GetComponent<RectTransform>();
            character.IsLeft = actor.Left;
            rect.SetParent(transform, false);
            // Placed first among siblings, so UGUI draws it behind the bubble and the other panel
            // children.
            rect.SetAsFirstSibling();
            rect.SetAnchor(actor.Left ? AnchorPresets.BottomLeft : AnchorPresets.BottomRight);
            rect.anchoredPosition = new Vector2(actor.Left ? -1000f : 1000f, 70f);
            currentCharacters.Add(character);

            // The first phrase spoken by this actor sets its starting emoji. First throws if the
            // actor has no phrase.
            var emoji = info.Phrases.First(x => x.Name == actor.Name).Emoji;
            character.EmojiKey = emoji;

            rect.DOAnchorPosX(0, 0.5f).SetEase(Ease.OutBack).SetDelay(i * 0.5f).OnStart(() =>
            {
                // The component is enabled only when its own slide begins, which is after its
                // stagger delay.
                character.enabled = true;
            }).OnComplete(() =>
            {
                completedCount += 1;
                if (completedCount == info.Actors.Count && OnComplete != null) OnComplete();
            });
        }
    }

    /// <summary>
    /// Dims non-speakers and shrinks them to 0.9, and restores the speaker to full size in white.
    /// It shrinks the bubble, rebuilds it on the speaker's side, pops it in and starts typing the
    /// text. OnComplete fires after the pop-in.
    /// </summary>
    private void UpdateDialogInfo(DialogInfo.CharPhrase phrase, Action OnComplete = null)
    {
        float updateInterval = 0.25f;
        DialogPanelChar currentChar = this.currentCharacters.Find(x => x.СharacterName.ToString() == phrase.Name);
        currentChar.EmojiKey = phrase.Emoji;
        foreach (DialogPanelChar character in currentCharacters)
        {
            if (character.СharacterName.ToString() != phrase.Name)
            {
                // Mathf.Sign keeps the mirroring, so a right-side actor goes from -1 to -0.9.
                character.transform.DOScale(new Vector2(Mathf.Sign(character.transform.localScale.x) * 0.9f, 0.9f), updateInterval).SetEase(Ease.OutSine);
                character.Image.DOColor(new Color(0.7f, 0.7f, 0.7f), updateInterval);
            }
            else
            {
                character.Image.DOColor(Color.white, updateInterval);
                character.transform.DOScale(character.IsLeft ? new Vector2(1, 1) : new Vector2(-1, 1), updateInterval).SetEase(Ease.OutSine);
            }
        }

        this.view.imgDialogBody.rectTransform.DOKill();
        // When the bubble is already at zero, as it is after Purge, the duration is 0 and the
        // rebuild happens immediately. Otherwise the shrink takes 0.25 s.
        this.view.imgDialogBody.rectTransform.DOScale(Vector3.zero, this.view.imgDialogBody.transform.localScale.x != 0 ? updateInterval : 0).OnComplete(() =>
        {
            //получить новые параметры, на которых загрузится диалоговое окошко
            Boolean isLeft = currentCharacters.Find(x => x.СharacterName.ToString() == phrase.Name).IsLeft;
            var dialogBodySizeDelta = this.view.imgDialogBody.rectTransform.sizeDelta;
            //подготовить окно
            this.view.imgDialogBody.transform.localScale = Vector2.one;
            this.view.imgDialogBody.rectTransform.pivot = new Vector2(isLeft ? 0f : 1f, 1f);
            this.view.imgDialogBody.rectTransform.SetAnchor(AnchorPresets.BottomCenter);
            this.view.imgDialogBody.rectTransform.anchoredPosition = new Vector2(isLeft ? -dialogBodySizeDelta.x / 2 : dialogBodySizeDelta.x / 2, dialogBodySizeDelta.y);
            this.view.imgDialogBody.rectTransform.DOKill();

            //окошко можно отобразить и анимировать

            this.view.imgDialogBody.rectTransform.DOScale(Vector3.zero, 0.35f).From().OnComplete(() =>
            {
                if (OnComplete != null) OnComplete();
            });

            this.view.textBody.GetComponent<TextWriter>().StartWrite(App.Translate(phrase.Text));

            var posTitle = this.view.imgTitle.rectTransform.anchoredPosition;
            this.view.imgTitle.rectTransform.anchoredPosition = new Vector2(isLeft ? -View.DIALOG_TITLE_POS_X : View.DIALOG_TITLE_POS_X, posTitle.y);
            this.view.textTitle.text = App.Translate("Char" + currentChar.СharacterName);

            var posCursor = this.view.imgDialogСursor.rectTransform.anchoredPosition;
            this.view.imgDialogСursor.rectTransform.anchoredPosition = new Vector2(isLeft ? -View.DIALOG_CURSOR_POS_X : View.DIALOG_CURSOR_POS_X, posCursor.y);
            this.view.imgDialogСursor.transform.localScale = new Vector2(isLeft ? 1 : -1, 1);
        });

        // A quest ID that is not empty shows the matching user quest in task slot 0 straight away.
        // QuestID2 fills slot 1 after 0.35 s, which matches the bubble pop-in.
        if (phrase.QuestID != string.Empty)
        {
            var quest = App.User.Quests.FirstOrDefault(x => x.ID == phrase.QuestID);
            if (quest != null)
            {
                App.UI.Get<TaskPanel>().Appear(quest, 0);
            }
        }

        if (phrase.QuestID2 != string.Empty)
        {
            var quest = App.User.Quests.FirstOrDefault(x => x.ID == phrase.QuestID2);
            if (quest != null)
            { 
                DOVirtual.DelayedCall(.35f, () =>
                {
                    App.UI.Get<TaskPanel>().Appear(quest, 1);
                });
            }
        }
    }

    // A click on the panel moves to the next phrase once the current one has come in.
    private void Update() { if (isMouseAvailiable && Input.GetMouseButtonDown(0)) NextPhrase(); }

    /// <summary>
    /// Closes the click gate until the phrase animation completes. The index is advanced at once,
    /// before the animation ends. With three phrases, calls at indices 0, 1 and 2 show phrases, and
    /// the fourth call closes the dialog.
    /// </summary>
    private void NextPhrase(Action OnComplete = null)
    {
        this.isMouseAvailiable = false;

        if (currentPhrase == currentInfo.Phrases.Count)
        {
            this.Close();
            return;
        }

        this.UpdateDialogInfo(currentInfo.Phrases[currentPhrase], () =>
        {
            if (OnComplete != null) OnComplete();
            this.isMouseAvailiable = true;
        });

        currentPhrase++;
    }

    /// <summary>
    /// The bubble shrinks over 0.15 s, then the actors slide to ±1000 over 0.25 s. After 0.26 s the
    /// strips go, and 0.3 s after that the promise is fulfilled and completion is reported. Spawned
    /// actors stay until Purge runs.
    /// </summary>
    private void Close()
    {
        this.isMouseAvailiable = false;
        float durationScale = 0.15f;
        this.view.imgDialogBody.rectTransform.DOScale(0f, durationScale).OnComplete(() =>
        {
            foreach (DialogPanelChar character in currentCharacters)
            {
                character.RectTransform.DOAnchorPosX(!character.IsLeft ? 1000 : -1000, 0.25f).SetEase(Ease.InBack);
            }
            DOVirtual.DelayedCall(0.26f, () =>
            {
                this.BlackStrips(false, () =>
                {
                    currentPromise.Fulfill();
                    App.UI.OnDialogComplete(this.currentInfo);
                });
            });
        });
        // The task panel is hidden immediately, not after the animations.
        App.UI.Get<TaskPanel>().Disappear();
    }

    /// <summary>
    /// Calls OnComplete unconditionally after 0.3 s, so a caller must pass a callback. Passing
    /// false for ignoreTimeScale makes the delay follow Time.timeScale.
    /// </summary>
    private void BlackStrips (bool appear = true, Action OnComplete = null)
    {
        if (appear)
        {
            App.UI.Get<MattePanel>().Require(this, MattePanel.State.Show); 
        }
        else
        {
            App.UI.Get<MattePanel>().Require(this);
        }
        DOVirtual.DelayedCall(0.3f, () =>
        {
            OnComplete();
        }, false);
    }

    /// <summary>
    /// Matches by the enum's string name, the same way the string overload does.
    /// </summary>
    private GameObject GetCharacter(DialogPanelChar.Name name)
    {
        return GetCharacter(name.ToString());
    }

    private GameObject GetCharacter(string name)
    {
        // Returns null when no prefab carries this name, and Instantiate in AddCharacters would
        // then fail.
        return view.actors.Find(x => x.GetComponent<DialogPanelChar>().СharacterName.ToString() == name);
    }
    #endregion Dialog Fields

    //                                                              
    //       Dialog Mouse Fields
    //                                                              

    #region Dialog Mouse Fields
    [SerializeField]
    private DialogPanelTextBody m_DialogBody;

    /// <summary>
    /// WaitAndCheckClick hit-tests clicks against this button to decide whether a click means skip.
    /// </summary>
    public Button SkipButton;

    [HideInInspector]
    public bool SkipDialog = false;

    #region GetSet
    public DialogPanelTextBody DialogBody
    {
        get
        {
            return this.m_DialogBody;
        }
    } 
    #endregion GetSet

    /// <summary>
    /// A phrase authored in the inspector. ShowQuestID is shown there only when ShowQuest is
    /// ticked.
    /// </summary>
    [Serializable]
    public class CharacterPhraseInfo
    {
        public DialogPanelChar.Name CharacterName;
        public string PhraseKey;
        public string EmojiKey;
        public string FXEmojiKey;

        public bool ShowQuest;
        [ShowIf("ShowQuest")]
        public string ShowQuestID;
    }

    /// <summary>
    /// onNextPhrase receives each phrase index from 1 upward. onComplete runs after the exit
    /// animation.
    /// </summary>
    public void PlayDialog(Mouse.DialogBehaviour.Character[] initCharacters, CharacterPhraseInfo[] phrasesInfo, Action<int> onNextPhrase, Action onComplete)
    {
        this.PhrasesInfo = phrasesInfo;
        this.StartCoroutine(this.PlayDialogCoroutine(initCharacters, phrasesInfo, onNextPhrase, onComplete));
    }

    /// <summary>
    /// Polls every frame until any left click or until SkipDialog is already true. A click counts
    /// as a skip only when it hits SkipButton.
    /// </summary>
    private IEnumerator WaitAndCheckClick()
    {
        bool isClicked = false;
        while (!isClicked && !this.SkipDialog)
        {
            if (Input.GetMouseButtonDown(0))
            {
                this.SkipDialog = UnityUtils.HitCheckMouseUI(this.SkipButton.gameObject);
                isClicked = true;
            }
            yield return null;
        }
    }

    private IEnumerator PlayDialogCoroutine(Mouse.DialogBehaviour.Character[] initCharacters, CharacterPhraseInfo[] phrasesInfo, Action<int> onNextPhrase, Action onComplete)
    {
        bool questShowed = false;
        // Each actor is set up fully blacked out at scale 1, and its ShowValueY rises from 0 to 1
        // over 0.55 s, staggered by 0.1 s per index. An empty array makes initCharacters[0] below
        // throw.
        for (int i = 0; i < initCharacters.Length; i++)
        {
            Mouse.DialogBehaviour.Character characterInfo = initCharacters[i];
            DialogPanelChar characterObject = this.Characters.Find(x => x.СharacterName == characterInfo.Name);
            characterObject.UpdateView(characterInfo.IsLeft, characterInfo.EmojiKey, characterInfo.FXEmojiKey, characterInfo.OffsetX);
            characterObject.SortingIndex = i;
            characterObject.Scale = 1f;
            characterObject.BlackoutValue = 1f;
            DOVirtual.Float(0f, 1f, 0.55f, (value) => { characterObject.ShowValueY = value; }).SetDelay(i * 0.1f);
        }
        var firstCharacter = this.Characters.Find(x => x.СharacterName == initCharacters[0].Name);
        firstCharacter.Scale = 1.05f;
        firstCharacter.BlackoutValue = 0;
        // With three actors this waits 0.85 s, which covers the last start at 0.2 s plus its 0.55
        // s rise.
        yield return new WaitForSeconds(0.55f + 0.1f * initCharacters.Length);
        for (int i = 0; i < phrasesInfo.Length; i++)
        {
            if (i > 0)
            {
                // Skipped for the first phrase, so the callback sees indices 1 and up.
                onNextPhrase(i);
            }
            CharacterPhraseInfo phraseInfo = phrasesInfo[i];
            DialogPanelChar talkingCharacter = this.Characters.Find(x => x.СharacterName == phraseInfo.CharacterName);
            // Sorting indices are reset to 0..n-1, and non-speakers ease back to scale 1 and full
            // blackout over 0.35 s.
            for (int j = 0; j < initCharacters.Length; j++)
            {
                Mouse.DialogBehaviour.Character characterInfo = initCharacters[j];
                DialogPanelChar character = this.Characters.Find(x => x.СharacterName == characterInfo.Name);
                character.SortingIndex = j;
                if (character.СharacterName != talkingCharacter.СharacterName)
                {
                    DOVirtual.Float(character.Scale, 1f, 0.35f, (value) => { character.Scale = value; });
                    DOVirtual.Float(character.BlackoutValue, 1f, 0.35f, (value) => { character.BlackoutValue = value; });
                }
            }
            DOVirtual.Float(talkingCharacter.Scale, 1.05f, 0.35f, (value) => { talkingCharacter.Scale = value; });
            DOVirtual.Float(talkingCharacter.BlackoutValue, 0f, 0.35f, (value) => { talkingCharacter.BlackoutValue = value; });
            // The child count is larger than any 0..n-1 index assigned above.
            talkingCharacter.SortingIndex = talkingCharacter.transform.parent.childCount;
            if (phraseInfo.ShowQuest)
            {
                var quest = App.User.Quests.FirstOrDefault(x => x.ID == phraseInfo.ShowQuestID);
                if (quest != null)
                {
                    App.UI.Get<TaskPanel>().Appear(quest, 0);
                }
                questShowed = true;
            }
            // Each phrase shows, waits for a click, clears the speaker's FX emoji, hides the text
            // and then hides any task panel.
            yield return this.StartCoroutine(this.DialogBody.ShowPhraseInPlayMode(phraseInfo, 0.35f));
            yield return this.WaitAndCheckClick();
            talkingCharacter.DialogPanelCharacterFX.HideFXEmoji();
            yield return this.DialogBody.HidePhrase(0.35f);
            if (App.UI.Get<TaskPanel>().IsShow)
            {
                App.UI.Get<TaskPanel>().Disappear();
            }
            // On skip, if no quest has been shown yet, the first phrase with ShowQuest shows its
            // quest for 0.75 s. The flag is then reset and the loop ends.
            if (this.SkipDialog)
            {
                if (!questShowed)
                {
                    for (int j = 0; j < phrasesInfo.Length; j++)
                    {
                        if (phrasesInfo[j].ShowQuest)
                        {
                            var quest = App.User.Quests.FirstOrDefault(x => x.ID == phrasesInfo[j].ShowQuestID);
                            if (quest != null)
                            {
                                App.UI.Get<TaskPanel>().Appear(quest, 0);
                            }
                            yield return new WaitForSeconds(0.75f);
                            if (App.UI.Get<TaskPanel>().IsShow)
                            {
                                App.UI.Get<TaskPanel>().Disappear();
                            }
                            questShowed = false;
                            break;
                        }
                    }
                }
                this.SkipDialog = false;
                break;
            }
        }
        // Mirrors the intro: ShowValueY falls from 1 to 0 with the same stagger and wait.
        for (int i = 0; i < initCharacters.Length; i++)
        {
            Mouse.DialogBehaviour.Character characterInfo = initCharacters[i];
            DialogPanelChar characterObject = this.Characters.Find(x => x.СharacterName == characterInfo.Name);
            DOVirtual.Float(1f, 0f, 0.55f, (value) => { characterObject.ShowValueY = value; }).SetDelay(i * 0.1f);
        }
        yield return new WaitForSeconds(0.55f + 0.1f * initCharacters.Length);
        Debug.Log("complete");
        onComplete();
    }

    /// <summary>
    /// A static preview with no tweens. It returns if the phrase is null or its character is not in
    /// Characters. The speaker gets scale 1.05 and no blackout, and the others get scale 1 and full
    /// blackout.
    /// </summary>
    public void ShowPhraseInEditorMode(CharacterPhraseInfo phraseInfo)
    {
        if (phraseInfo == null)
        {
            return;
        }
        DialogPanelChar talkingCharacter = this.Characters.FirstOrDefault(x => x.СharacterName == phraseInfo.CharacterName);
        if (talkingCharacter == null)
        {
            return;
        }
        this.DialogBody.ShowPhraseInEditorMode(phraseInfo);
        this.DialogBody.IsLeft = talkingCharacter.IsLeft;
        foreach (var character in this.Characters)
        {
            character.Scale = 1f;
            character.BlackoutValue = 1f;
        }
        talkingCharacter.Scale = 1.05f;
        talkingCharacter.BlackoutValue = 0f;
        talkingCharacter.SortingIndex = talkingCharacter.transform.parent.childCount;
    }
    #endregion Dialog Mouse Fields
}
