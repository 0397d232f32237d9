/*
 * Floor piece that adds its counter as a flow direction on its cell, ignores splash touches its
 * flags exclude, and on touch may lay a cover on its cell and flash a highlight sprite.
 */
using DG.Tweening;
using Utils;

public class BoardFloor : BoardObject
{
    public UnityEngine.SpriteRenderer TouchSprite;

    public override void OnCellChange(Cell prev, Cell curr)
    {
        if (this.Cell != null)
        {
            this.Cell.AddAhead((Cell.Direction) this.Counter);
        }
    }

    public override bool Touchable(TouchArgs args)
    {
        if (args.type == TouchType.SplashChipMatch && !this.TouchByMatch) return false;
        if (args.type == TouchType.SplashChipDie && !this.TouchByDie) return false;

        return true;
    }

    public override void Touch(TouchArgs args)
    {
        try
        {
            if (args.cover && !this.Cell.HasCover && !this.Cell.IsBreakCover)
            {
                this.Board.CreateObject(BoardObjectType.Cover, this.Cell, 0);
            }

            // Running fades are killed first, so repeated touches restart the 0.5 s flash instead
            // of stacking tweens.
            this.TouchSprite.DOKill();
            var touch = DOTween.Sequence();
            touch.Append(this.TouchSprite.DOFade(0.7f, 0.15f).SetEase(Ease.OutCubic));
            touch.Append(this.TouchSprite.DOFade(0.0f, 0.35f).SetEase(Ease.Linear));
        }
        finally
        {
        }
    }
}
