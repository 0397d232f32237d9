/*
 * Slides quest cards in from a screen corner and sweeps them out again, using DOTween on each
 * View's RectTransform. Appear fills one card from a quest, anchors it bottom-right or
 * bottom-left, and plays an overshooting slide with tilt and scale. Disappear sends every card
 * out, staggered by index, and works out each card's side from the sign of its current x.
 * ShowInEditor places a card at its resting spot with no animation. Appear asks the UI for this
 * panel with state 1, and each card that finishes Disappear asks again with state 0.
 */
using System;
using TMPro;
using UnityEngine;
using UI;
using DG.Tweening;

public class TaskPanel : BasePanel
{

    public View[] tasks;
    [Serializable]
    public class View
    {
        [SpaceAttribute(10)]
        public int ANCHOR_POS_X = 200;
        public int ANCHOR_POS_Y = -230;
        public RectTransform body;
        public SpriteRenderer icon;
        public TextMeshProUGUI textTitle;
        public TextMeshProUGUI textDescription;
    }

    public void ShowInEditor(UserQuest quest, int index = 0, bool left = false)
    {
        if (quest == null)
            return;
        View view = tasks[index];

        // Unlike Appear, no tween runs here, so the card is put straight at its final x:
        // -ANCHOR_POS_X on the right side and +ANCHOR_POS_X on the left.
        view.body.SetAnchor(!left ? AnchorPresets.BottomRight : AnchorPresets.BottomLeft);

        view.body.anchoredPosition = new Vector2(!left ? -view.ANCHOR_POS_X : view.ANCHOR_POS_X, view.ANCHOR_POS_Y);

        view.icon.sprite = App.MapManager.QuestsHelper.GetQuestSprite(quest.ID);
        view.textDescription.text = App.Translate(quest.Title);
    }

    public void Appear(UserQuest quest, int index = 0, bool left = false)
    {
        App.Audio.Play(Sound.interface_Swish);
        App.UI.Get<TaskPanel>().Require(this, 1);
        View view = tasks[index];

        view.body.gameObject.SetActive(true);

        // A null quest still animates the card, but its icon and text stay as they were.
        if (quest != null)
        {
            view.icon.sprite = App.MapManager.QuestsHelper.GetQuestSprite(quest.ID);
            view.textDescription.text = App.Translate(quest.Title);
        }

        view.body.SetAnchor(!left ? AnchorPresets.BottomRight : AnchorPresets.BottomLeft);

        // The slide starts on the opposite sign of where it settles. Example for the right side
        // with ANCHOR_POS_X 200: start at 200, overshoot to -240, then settle at -200.
        view.body.anchoredPosition = new Vector2(!left ? view.ANCHOR_POS_X : -view.ANCHOR_POS_X, view.ANCHOR_POS_Y);
        view.body.rotation = Quaternion.Euler(0, -55, !left ? 15 : -15);

        view.body.localScale = Vector3.one * .8f;

        view.body.DOAnchorPosX(!left ? (-view.ANCHOR_POS_X * 1.2f) : (view.ANCHOR_POS_X * 1.2f), .25f).SetEase(Ease.OutSine).OnComplete(() =>
        {
            view.body.DOAnchorPosX(!left ? (-view.ANCHOR_POS_X) : (view.ANCHOR_POS_X), .25f).SetEase(Ease.OutSine);
        });
        // Scale goes 0.8 to 1.05 and tilt goes to ±6 degrees, both after 0.15 s. Their follow-up
        // tweens return the card to scale 1 and no rotation.
        view.body.DOScale(Vector3.one * 1.05f, .2f).SetEase(Ease.OutSine).SetDelay(.15f);
        view.body.DORotateQuaternion(Quaternion.Euler(0, 0, !left ? -6 : 6), .2f).SetEase(Ease.OutSine).SetDelay(.15f).OnComplete(() =>
        {
            view.body.DORotateQuaternion(Quaternion.Euler(0, 0, 0), .2f).SetEase(Ease.InSine).SetEase(Ease.OutSine);
            view.body.DOScale(Vector3.one, .2f).SetEase(Ease.OutSine);
        });
    }

    public void Disappear()
    {
        App.Audio.Play(Sound.interface_Swish);
        for (int i = 0, imax = tasks.Length; i < imax; i++)
        {
            View view = tasks[i];
            Vector2 position = view.body.anchoredPosition;
            // Appear leaves left cards at positive x and right cards at negative x, so the side is
            // recovered from the sign of x.
            bool left = position.x > 0f;
            // Each card starts 0.2 s after the previous one, so card 2 waits 0.4 s.
            float delay = i * 0.2f;

            view.body.DORotateQuaternion(Quaternion.Euler(0, -55, !left ? 25 : -25), .3f).SetEase(Ease.OutSine).SetDelay(delay).OnComplete(() =>
            {
                view.body.DORotateQuaternion(Quaternion.Euler(0, 0, !left ? -45 : 45), .35f).SetEase(Ease.InSine);
            });
            // The card first moves outward to 1.45 times the distance, then crosses to the
            // opposite sign at 1.6 times. For the right side with 200, that is -290, then +320.
            view.body.DOAnchorPosX(!left ? (-view.ANCHOR_POS_X * 1.45f) : (view.ANCHOR_POS_X * 1.45f), .35f).SetEase(Ease.OutSine).SetDelay(delay).OnComplete(delegate ()
            {
                view.body.DOScale(Vector3.one * 1.1f, .35f).SetEase(Ease.OutSine);
                view.body.DOAnchorPosX(!left ? view.ANCHOR_POS_X * 1.6f : -view.ANCHOR_POS_X * 1.6f, .35f).SetEase(Ease.InSine).OnComplete(() =>
                {
                    view.body.gameObject.SetActive(false);
                    // This runs once for each card, when that card's exit ends.
                    App.UI.Get<TaskPanel>().Require(this, state: 0);
                });
            });
        }
    }
}
