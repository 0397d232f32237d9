/*
 * Runs one tutorial step: it darkens the screen, cuts a shaped hole over a UI element or board
 * cells, shows a message beside it, and waits for the step's cancel condition. Open checks that
 * the step can be shown, stores it in stepInfo and starts Hightlight. Hightlight waits for the
 * target's transition, fades in the shade, mask and message, may lock a board move, then hands
 * over to WaitForUserInput. Update closes the panel whenever IsPossible fails for the stored step.
 * Message placement is computed from the mask rect, then clamped into the panel and pushed off the
 * mask.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using ToJ;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class TutorPanel : BasePanel
{
    public Image Shade;
    public Mask ShadeMask;
    public RectTransform Info;

    /// <summary>
    /// Visibility is the panel's alpha, so any nonzero alpha counts as visible.
    /// </summary>
    private bool IsVisible
    {
        get
        {
            return this.alpha != 0;
        }
        set
        {
            this.alpha = !value ? 0 : 1;
        }
    }
    private bool IsAnimating { get; set; }

    private TriggerActionTutor.Info stepInfo;

    private void Update()
    {
        // This resets blocksRaycasts to false every frame, then closes the panel once the current
        // step can no longer be shown. A null stepInfo passes IsPossible.
        blocksRaycasts = false;
        if (!IsPossible(stepInfo))
            Close();
    }

    public void Open(TriggerActionTutor.Info info)
    {
        App.Log(this, "Open: " + info.Name);
        // Opening again while a step is active replaces stepInfo. The older WaitForUserInput then
        // sees a different step and will not close the panel.
        if (IsPossible(info))
        {
            stepInfo = info;
            Open();
            StartCoroutine(Hightlight());
        }
        else
            App.LogWarning(this, "Open#Fail: Can't hightlight target");
    }

    [Button]
    public void ShowTip(RectTransform targetRect, string messageKey)
    {
        TriggerActionTutor.Info info = new TriggerActionTutor.Info
        {
            Shade = new TriggerActionTutor.ShadeData
            {
                Position = TriggerActionTutor.ShadeData.ShadePosition.UI,
                UI = targetRect
            },
            Message = new TriggerActionTutor.MessageData
            {
                Message = messageKey,
                Anchor = TriggerActionTutor.MessageData.MessageAnchor.Center
            },

            Cancel = TriggerActionTutor.CancelAction.OnClick
        };

        Open(info);
    }

    private IEnumerator Hightlight()
    {
        // UIScaler.Handle runs first, so the rect sizes used by the position maths below are
        // current.
        GetComponent<UIScaler>().Handle();

        float time = .2f;

        string tutorId = stepInfo.Name;
        TriggerActionTutor.ShadeData shade = stepInfo.Shade;
        TriggerActionTutor.MessageData message = stepInfo.Message;
        TriggerActionTutor.CancelAction cancel = stepInfo.Cancel;
        TriggerActionTutor.MoveData move = stepInfo.Turn;

        IsAnimating = true;
        // The panel stays at alpha 0 while the target UI element is still in transit, so the hole
        // is not placed over a moving target.
        IsVisible = false;

        yield return WaitForTargetAnimation(shade);

        IsVisible = true;

        if (shade != null)
        {
            Shade.gameObject.SetActive(true);
            Shade.color = new Color(0, 0, 0, .7f);
            // DOFade and DOScale with From() start at the given value and return to the one just
            // set. The shade fades in from clear, and the mask shrinks from 1.5 times its size.
            Shade.DOFade(0f, time).From();
        }
        else
            Shade.gameObject.SetActive(false);

        // The mask is enabled only when the shade has a Shape sprite. Its rect takes the sprite
        // texture's pixel size before the position and scale are applied.
        if (shade != null && shade.Shape && Shade.gameObject.activeSelf)
        {
            ShadeMask.IsMaskingEnabled = true;
            ShadeMask.ChangeMaskTexture(shade.Shape.texture);
            ShadeMask.GetComponent<RectTransform>().sizeDelta = new Vector2(shade.Shape.texture.width, shade.Shape.texture.height);
            ShadeMask.GetComponent<RectTransform>().anchoredPosition = GetMaskPosition(shade);
            ShadeMask.transform.localScale = GetMaskScale(shade);

            ShadeMask.transform.DOScale(1.5f * ShadeMask.transform.localScale, time).From();
        }
        else
            ShadeMask.IsMaskingEnabled = false;

        // The message position depends on ShadeMask.IsMaskingEnabled, so the mask must be set up
        // before this block.
        if (!string.IsNullOrEmpty(message.Message))
        {
            Info.GetComponentInChildren<TextMeshProUGUI>().text = Utils.General.TextWriterUtil.Colorize(App.Translate(message.Message), -1);
            Info.gameObject.SetActive(true);
            Info.anchoredPosition = GetInfoPosition(message);
            Info.GetComponent<CanvasGroup>().alpha = 1f;
            Info.GetComponent<CanvasGroup>().DOFade(0f, time).From();
            Info.DOAnchorPosY(Info.anchoredPosition.y - 100f, time).From();
        }
        else
            Info.gameObject.SetActive(false);

        // A board move is forced only for cell shades with a nonzero Source. Source (0,0)
        // therefore means no move.
        if (shade != null && shade.Position == TriggerActionTutor.ShadeData.ShadePosition.Cell && move.Source != Vector2.zero)
        {
            Board board = App.LevelManager.Board;
            Cell cell = board.GetCell((int)move.Source.x, (int)move.Source.y);
            List<Cell> cells = new List<Cell>();
            var dictionary = new Dictionary<TriggerActionTutor.MoveData.MoveDirection, Cell>
            {
                { TriggerActionTutor.MoveData.MoveDirection.Top, cell.Top },
                { TriggerActionTutor.MoveData.MoveDirection.Right, cell.Right },
                { TriggerActionTutor.MoveData.MoveDirection.Bottom, cell.Bottom },
                { TriggerActionTutor.MoveData.MoveDirection.Left, cell.Left }
            };
            foreach (var direction in dictionary.Keys)
            {
                // Direction is a flag set. Each neighbour whose flag is present becomes an allowed
                // target, for example Top|Left gives the cell above and the cell to the left.
                bool isValid = (move.Direction & direction) != TriggerActionTutor.MoveData.MoveDirection.None;
                if (isValid) cells.Add(dictionary[direction]);
            }

            App.LevelManager.SetMandatoryTurn(move.Locker, cell, cells.ToArray());
        }

        yield return new WaitForSeconds(time);

        IsAnimating = false;
        // IsAnimating is cleared before waiting for input, so only the intro counts as animating.
        yield return WaitForUserInput(stepInfo);
    }

    private IEnumerator WaitForUserInput(TriggerActionTutor.Info info)
    {
        App.OnTutorStepBegin.Invoke(info.Name);

        // Input is unlocked while the step waits. It is locked again afterwards only when the
        // step's Turn has Locker set.
        App.UI.IsLocked = false;
        yield return WaitCancelAction(info.Cancel, info.Shade);
        if (info.Turn != null && info.Turn.Locker) App.UI.IsLocked = true;

        // RESERVE: Don't Close all tutor step!!!
        if (info == stepInfo)
            Require(this, 0);

        App.OnTutorStepEnd.Invoke(info.Name);
    }

    private bool IsPossible(TriggerActionTutor.Info info)
    {
        // A step fails when the panel is shown and its target UI is inactive in the hierarchy.
        // Outside the shown state both checks are false.
        bool inactiveInHierarchy = IsShow && info != null && info.Shade != null && info.Shade.UI != null && !info.Shade.UI.gameObject.activeInHierarchy;
        // A non-fullscreen shade also fails when some popup is topmost and does not contain the
        // target, including when there is no target at all.
        bool anotherPopup = IsShow && info != null && info.Shade != null && info.Shade.Position != TriggerActionTutor.ShadeData.ShadePosition.Fullscreen && App.UI.GetTopmostPopup() != null && (info.Shade.UI == null || !App.UI.GetTopmostPopup().Contains(info.Shade.UI.transform));

        return !inactiveInHierarchy && !anotherPopup;
    }

    private Vector3 GetMaskScale(TriggerActionTutor.ShadeData shade)
    {
        if (shade.Position == TriggerActionTutor.ShadeData.ShadePosition.Cell)
        {
            // The ratio of the board's world scale to this panel's world scale sizes the mask to
            // the board. The extra 1.12 factor matches the factor used in GetMaskPosition.
            float overScale = App.LevelManager.Board.transform.lossyScale.x / transform.lossyScale.x;
            return 1.12f * Vector3.one * overScale;
        }
        else if (shade.Position == TriggerActionTutor.ShadeData.ShadePosition.UI)
        {
            var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(GetComponent<RectTransform>(), shade.UI);
            // The texture is scaled to cover the target's bounds. Example: bounds 200 wide,
            // texture 100 wide and ShapeScale.x 1 give an x scale of 2.
            return new Vector3(shade.ShapeScale.x * bounds.extents.x * 2 / shade.Shape.texture.width,
                shade.ShapeScale.y * bounds.extents.y * 2 / shade.Shape.texture.height, 1);
        }
        else
            return Vector3.one;
    }

    private Vector2 GetMaskPosition(TriggerActionTutor.ShadeData shade)
    {
        if (shade.Position == TriggerActionTutor.ShadeData.ShadePosition.Cell)
        {
            float scale = 1.12f;
            float offset = 11.2f;
            // Corner is converted to board-local units through Cell.SIZE, then moved by half the
            // scaled texture minus 11.2. With a 100-pixel texture that shift is 56 - 11.2 = 44.8
            // on each axis.
            var cellPoint = new Vector2(shade.Corner.x, shade.Corner.y) * Cell.SIZE + new Vector2(shade.Shape.texture.width * scale, shade.Shape.texture.height * scale) / 2 - Vector2.one * offset;
            var worldPoint = App.LevelManager.Board.transform.TransformPoint(cellPoint);
            // The point goes from board space to world space, then into this panel's local space.
            return transform.InverseTransformPoint(worldPoint);
        }
        else if (shade.Position == TriggerActionTutor.ShadeData.ShadePosition.UI)
        {
            var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(GetComponent<RectTransform>(), shade.UI);
            return bounds.center;
        }
        else
            return Vector2.zero;
    }

    private Vector2 GetInfoPosition(TriggerActionTutor.MessageData message)
    {
        Vector2 position = Vector2.zero;
        if (ShadeMask.IsMaskingEnabled)
        {
            // The layout is rebuilt first so Info.rect reflects the newly set message text.
            LayoutRebuilder.ForceRebuildLayoutImmediate(Info);

            float offset = 100 + message.Offset;
            RectTransform maskRect = ShadeMask.GetComponent<RectTransform>();
            Vector2 maskPosition = maskRect.anchoredPosition;

            switch (message.Anchor)
            {
                case TriggerActionTutor.MessageData.MessageAnchor.Top:
                    // The gap between mask centre and message centre is half the mask plus half
                    // the message plus 100 + Offset. Example: mask height 200, message 80 and
                    // Offset 0 give 240 above the mask centre.
                    position = maskPosition + new Vector2(0, maskRect.sizeDelta.y / 2f + Info.rect.height / 2f + offset);
                    break;
                case TriggerActionTutor.MessageData.MessageAnchor.Bottom:
                    position = maskPosition - new Vector2(0, maskRect.sizeDelta.y / 2f + Info.rect.height / 2f + offset);
                    break;
                case TriggerActionTutor.MessageData.MessageAnchor.Right:
                    position = maskPosition + new Vector2(maskRect.sizeDelta.x / 2f + Info.rect.width / 2f + offset, 0);
                    break;
                case TriggerActionTutor.MessageData.MessageAnchor.Left:
                    position = maskPosition - new Vector2(maskRect.sizeDelta.x / 2f + Info.rect.width / 2f + offset, 0);
                    break;
                case TriggerActionTutor.MessageData.MessageAnchor.Center:
                    position = rectTransform.sizeDelta / 2f;
                    break;
            }
        }
        else
            position = rectTransform.sizeDelta / 2f;

        // The bounds correction runs before the overlap push, so the push can still move the
        // message partly outside the panel.
        position -= CalculateBoundsOffset(position);
        position += CalculateOverlapsOffset(position);

        return position;
    }

    private Vector2 CalculateBoundsOffset(Vector2 position)
    {
        var offset = Vector2.zero;

        Vector2 min = position - Info.sizeDelta / 2f;
        Vector2 max = position + Info.sizeDelta / 2f;

        Vector2 minValid = Vector2.zero;
        Vector2 maxValid = rectTransform.sizeDelta;

        // The overshoot is subtracted by the caller. Example: panel width 1000 and a 300-wide
        // message at x 900 reach 1050, so x moves back by 50 to 850.
        if (max.x > maxValid.x)
            offset.x = max.x - maxValid.x;
        else if (min.x < minValid.x)
            offset.x = min.x - minValid.x;

        if (max.y > maxValid.y)
            offset.y = max.y - maxValid.y;
        else if (min.y < minValid.y)
            offset.y = min.y - minValid.y;

        return offset;
    }

    private Vector2 CalculateOverlapsOffset(Vector2 position)
    {
        Vector2 maskPosition = ShadeMask.GetComponent<RectTransform>().anchoredPosition;

        Rect maskRect = new Rect(maskPosition - ShadeMask.GetComponent<RectTransform>().sizeDelta / 2f, ShadeMask.GetComponent<RectTransform>().sizeDelta);
        Rect infoRect = new Rect(position - Info.rect.size / 2f, Info.rect.size);

        Rect parentRect = rectTransform.rect;

        if (!infoRect.Overlaps(maskRect))
            return Vector2.zero;

        switch (stepInfo.Message.Anchor)
        {
            case TriggerActionTutor.MessageData.MessageAnchor.Top:
            case TriggerActionTutor.MessageData.MessageAnchor.Bottom:
                // The message moves horizontally to whichever side of the mask has more room in
                // the panel, placing its edge against the mask's edge.
                if (maskRect.min.x - parentRect.min.x > parentRect.max.x - maskRect.max.x)
                    return new Vector2(maskRect.min.x - infoRect.max.x, 0);
                else
                    return new Vector2(maskRect.max.x - infoRect.min.x, 0);
            case TriggerActionTutor.MessageData.MessageAnchor.Right:
            case TriggerActionTutor.MessageData.MessageAnchor.Left:
                // For side anchors the message moves vertically instead, below the mask if the
                // space above the mask is larger than the space below it, otherwise above.
                if (parentRect.max.y - maskRect.max.y > maskRect.min.y - parentRect.min.y)
                    return new Vector2(0, maskRect.min.y - infoRect.max.y);
                else
                    return new Vector2(0, maskRect.max.y - infoRect.min.y);
        }

        return Vector2.zero;
    }

    private IEnumerator WaitForTargetAnimation(TriggerActionTutor.ShadeData shade)
    {
        if (shade != null && shade.Position == TriggerActionTutor.ShadeData.ShadePosition.UI && shade.UI != null)
        {
            UIBase.UIElement element = shade.UI.GetComponentInParent<UIBase.UIElement>();
            if (element != null)
                while (element.IsTransit)
                    yield return null;
        }
    }

    private IEnumerator WaitCancelAction(TriggerActionTutor.CancelAction cancel, TriggerActionTutor.ShadeData shade)
    {
        // A step with no cancel action, or a shade without a Shape, ends on any key or button
        // press. The first yield skips the frame in which the step started.
        if (cancel == TriggerActionTutor.CancelAction.None || shade.Shape == null)
        {
            yield return null;
            while (!Input.anyKeyDown)
                yield return null;
        }
        else if (cancel == TriggerActionTutor.CancelAction.OnClick)
        {
            yield return null;
            // A click counts only when HasTransparentPixelUnderCursor returns true for the spot
            // under the cursor.
            while (!(Input.GetMouseButtonDown(0) && HasTransparentPixelUnderCursor()))
                yield return null;
        }
        else if (cancel == TriggerActionTutor.CancelAction.OnTurn)
        {
            int turn = App.LevelManager.Turns;
            // The step waits until the level's Turns counter changes from its value at the start.
            while (turn == App.LevelManager.Turns)
                yield return null;
        }
        else if (cancel == TriggerActionTutor.CancelAction.OnHammerUse)
        {
            bool used = false;
            System.Action handler = null;
            handler = () =>
            {
                used = true;
                // Both this handler and the button handler below remove themselves on first use,
                // so they fire only once.
                App.OnLevelHammerUsed -= handler;
            };
            App.OnLevelHammerUsed += handler;

            yield return new WaitUntil(() => used);
        }
        else if (cancel == TriggerActionTutor.CancelAction.OnButton)
        {
            var button = shade.UI.GetComponent<Button>();
            if (button != null)
            {
                bool clicked = false;
                UnityEngine.Events.UnityAction handler = null;
                handler = () =>
                {
                    button.onClick.RemoveListener(handler);
                    clicked = true;
                };
                button.onClick.AddListener(handler);

                while (!clicked)
                    yield return null;
            }
            else
            {
                // If the target has no Button, any key or button press ends the step instead.
                while (!Input.anyKeyDown)
                    yield return null;
            }
        }
    }

    private bool HasTransparentPixelUnderCursor()
    {
        // With the mask object inactive, every click counts.
        if (!ShadeMask.gameObject.activeSelf)
            return true;

        bool hasTransparentPixel = false;
        RectTransform rect = ShadeMask.GetComponent<RectTransform>();

        Vector2 cursorPos = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(ShadeMask.GetComponent<RectTransform>(), Input.mousePosition, GetComponentInParent<Canvas>().worldCamera, out cursorPos);
        // Adding half the size moves the local point from the rect's centre to its lower-left
        // corner, so it can serve as texture pixel coordinates.
        cursorPos += rect.sizeDelta / 2f;

        Texture2D shape = ShadeMask.MainTex as Texture2D;
        if (shape && shape.isReadable)
        {
            int x = Mathf.RoundToInt(cursorPos.x);
            int y = Mathf.RoundToInt(cursorPos.y);
            if (x > 0 && x < shape.width && y > 0 && y < shape.height)
            {
                Color pixel = shape.GetPixel(x, y);
                // The result is true where the mask texture's alpha is above 0.2 at that pixel.
                // Points on row or column 0, or beyond the texture, give false.
                if (pixel.a > .2f)
                    hasTransparentPixel = true;
            }
        }
        else
        {
            // If the texture cannot be read, any point strictly inside the mask rect counts.
            hasTransparentPixel = cursorPos.x > 0 && cursorPos.x < rect.sizeDelta.x && cursorPos.y > 0 && cursorPos.y < rect.sizeDelta.y;
        }

        return hasTransparentPixel;
    }
}
