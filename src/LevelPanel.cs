/*
 * Drives the in-level HUD panel: it shows the level number, remaining turns, two level targets, a
 * coin counter and the hammer booster, and animates pieces, coins and booster shots flying into
 * it. Awake fills fixed-size effect pools, and every flight takes an object from one of them; when
 * a pool is exhausted the flight is skipped and its result is applied at once. Show subscribes to
 * changes of the "Booster_Hammer" item and Hide unsubscribes, so the two must stay paired.
 * SetLevel is called per level to reset targets, danger sprites and running animations.
 * IsAnimatingCounter is raised by each coin and chip flight coroutine while it runs, so
 * IsAnimating reports whether any flight is still in the air.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelPanel : BasePanel
{
    public TMPro.TextMeshProUGUI LevelText;
    public TMPro.TextMeshProUGUI Turns;
    public BoardTargetView Target1;
    public BoardTargetView Target2;
    public TMPro.TextMeshProUGUI CoinText;

    [Header("Booster")]
    public LevelPanelBooster LevelPanelBooster;
    public Sprite BoosterCounterSpriteDefault;
    public Sprite BoosterCounterSpritePlus;
    public Sprite BoosterBackgroundDefault;
    public Sprite BoosterBackgroundActive;

    [Header("Booster Icons")]
    [SerializeField]
    private Image BoosterDoubleRocketImage;

    [Header("VFX")]
    public Transform VFXContainer;
    public ParticleSystem VFXShineCoin;
    public Image ImageCoin;

    /// <summary>
    /// Pairs one image with the two sprites that IsDangerMode switches between.
    /// </summary>
    [Serializable]
    public class DangerModeImage
    {
        public Image Image;
        public Sprite SpriteDefault;
        public Sprite SpriteDanger;
    }

    public List<DangerModeImage> DangerModes;

    /// <summary>
    /// Public so Unity serializes it and it can be set in the inspector; OnValidate pushes the
    /// inspector value through the setter.
    /// </summary>
    public bool m_IsDangerMode;
    public bool IsDangerMode
    {
        get { return m_IsDangerMode; }
        set
        {
            // Every listed image is updated before the flag is stored, so assigning the current
            // value again still re-applies the sprites.
            foreach (var item in DangerModes)
                item.Image.sprite = value ? item.SpriteDanger : item.SpriteDefault;
            m_IsDangerMode = value;
        }
    }

    #region VFX
    [Space(5)]
    public GameObject VFXTrail;
    public GameObject VFXShine;
    public GameObject VFXCoin;
    public GameObject BoardTargetPrefab;

    FXPool _VFXTrailPool;
    FXPool _VFXShinePool;
    FXPool _VFXBoardTargetPool;
    public FXPool _VFXCoinPool;
    #endregion

    /// <summary>
    /// Incremented at the start of each coin and chip flight coroutine and decremented when it
    /// finishes; SetLevel zeroes it because StopAllCoroutines would otherwise leave stopped flights
    /// counted.
    /// </summary>
    public int IsAnimatingCounter;

    public bool IsAnimating { get { return IsAnimatingCounter > 0; } }

    public bool IsShowAnimation;

    float delayFactor;

    /// <summary>
    /// Runs in the editor when inspector values change, so the danger sprites follow the serialized
    /// flag without entering play mode.
    /// </summary>
    private void OnValidate()
    {
        IsDangerMode = m_IsDangerMode;
    }

    /// <summary>
    /// Pool sizes cap how many effects of each kind can be in flight together: 6 trails, 8 shines,
    /// 20 coins and 64 board targets. The trail pool gets a spawn offset with z forced to 50, and
    /// the coin pool spawns at the coin icon.
    /// </summary>
    void Awake()
    {
        Vector3 offset = VFXContainer.position;
        offset.z = 50;
        _VFXTrailPool = new FXPool(VFXContainer, VFXTrail, 6, offset);
        _VFXShinePool = new FXPool(VFXContainer, VFXShine, 8);
        _VFXCoinPool = new FXPool(VFXContainer, VFXCoin, 20, ImageCoin.transform.position);
        _VFXBoardTargetPool = new FXPool(VFXContainer, BoardTargetPrefab, 64);
    }

    private void UpdateBooster()
    {
        // A missing item is shown as 0 boosters instead of failing.
        var quantity = App.User.GetItem("Booster_Hammer");
        var amount = quantity == null ? 0 : App.User.GetItem("Booster_Hammer").Amount;
        LevelPanelBooster.Count = amount;
    }

    /// <summary>
    /// Resets the turns tween and rocket icon and refills the coin pool before the base panel
    /// animation runs. The level label is one-based: Progress 0 shows "1".
    /// </summary>
    protected override IEnumerator Show()
    {
        Turns.transform.DOKill();
        SetActivateRocketIcon(false, 2.5f);

        _VFXCoinPool.Reset();

        // Each Show adds a handler; without the matching removal in Hide, a second Show would make
        // UpdateBooster run twice per change.
        App.User.GetItem("Booster_Hammer").OnChange += UpdateBooster;

        LevelText.text = (App.User.Progress + 1).ToString();
        ResetTurnsAnimation();
        yield return base.Show();
    }

    /// <summary>
    /// Undoes Show's subscription and clears the booster's fly state and rocket icon; it finishes
    /// at once.
    /// </summary>
    protected override IEnumerator Hide()
    {
        App.User.GetItem("Booster_Hammer").OnChange -= UpdateBooster;
        LevelPanelBooster.IsReadyToFly = false;
        SetActivateRocketIcon(false, 0);
        LevelPanelBooster.Reset();
        yield break;
    }

    /// <summary>
    /// Returns the panel so calls can be chained. Stopping coroutines here drops any flights from
    /// the previous level, which is why the counter is zeroed just before.
    /// </summary>
    public LevelPanel SetLevel(LevelInfo level)
    {
        IsDangerMode = level.IsDanger;
        IsAnimatingCounter = 0;
        StopAllCoroutines();

        Turns.text = level.turns.ToString();

        // With fewer than two targets the unused views get null, e.g. one target gives Target1 the
        // target and Target2 null.
        var targets = level.GetTargets();
        Target1.Refresh(targets.Count > 0 ? targets[0] : null);
        Target2.Refresh(targets.Count > 1 ? targets[1] : null);

        UpdateBooster();
        return this;
    }

    /// <summary>
    /// Negative turns show as 0. Blinking starts at 5 or fewer turns, e.g. 5 blinks and 6 stops the
    /// blink.
    /// </summary>
    public LevelPanel SetTurns(int value)
    {
        if (value < 0) value = 0;
        Turns.text = value.ToString();
        SetTurnsBlinkAnimation(value <= 5);
        return this;
    }

    public void OnBoosterClick()
    {
        StartCoroutine(OnBoosterClick_Coroutine());
    }

    /// <summary>
    /// A locked booster only shows a tip. An empty booster opens the buy popup for the hammer
    /// product and waits for it; First throws if no product has that ID. The count is then re-read,
    /// and the booster fires only if it is no longer empty, so a cancelled purchase does nothing.
    /// </summary>
    IEnumerator OnBoosterClick_Coroutine()
    {
        if(!LevelPanelBooster.IsActive)
        {
            App.UI.Get<TutorPanel>().ShowTip(GetComponent<RectTransform>(), "int_tip_booster_lock");
            yield break;
        }
        if (LevelPanelBooster.IsEmpty)
        {
            var product = App.Data.Products.First(x => x.ID == AppProduct.PRODUCT_HAMMER);
            yield return App.UI.Get<BuyPopup>().Open(product);
        }

        UpdateBooster();

        if (!LevelPanelBooster.IsEmpty)
            LevelPanelBooster.OnClick();
        yield break;
    }

    /// <summary>
    /// Kills the fade tween on the text and the scale tween on its transform without completing
    /// them, then restores full white and unit scale.
    /// </summary>
    void ResetTurnsAnimation()
    {
        Turns.DOKill(false);
        Turns.transform.DOKill(false);
        Turns.color = Color.white;
        Turns.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Runs only while the animator is not already in the coin state; CoinText gets the starting
    /// value that each ShootCoin later adds one to.
    /// </summary>
    public void ToCoinState(int coins)
    {
        if (!IsCoinState)
        {
            ResetTurnsAnimation();
            CoinText.text = coins.ToString();
            animator.SetTrigger("CoinState");
            VFXShineCoin.Play();
        }
    }

    public void ShootBoost(Vector2 endWorldPosition, Action OnEndPosition = null)
    {
        StartCoroutine(ShootBoostCoroutine(endWorldPosition, OnEndPosition));
    }

    /// <summary>
    /// Flies a trail effect from the turns counter to the target along a vertical curve for 0.35 s,
    /// bending to a random side, then bursts a shine there. The callback runs on every path: at
    /// once if no trail is free, on arrival if no shine is free, or on arrival after the shine
    /// starts.
    /// </summary>
    IEnumerator ShootBoostCoroutine(Vector2 endWorldPosition, Action endPosition)
    {
        var vfxTrail = _VFXTrailPool.GetFromPool();
        if (vfxTrail == null)
        {
            if (endPosition != null)
                endPosition();
            yield break;
        }

        Turns.transform.localScale = Vector3.one;
        // Shrinks the turns counter by 10% with five vibrations over 0.25 s and forces the scale
        // back to one when done.
        Turns.transform.DOPunchScale(-Vector3.one * 0.1f, 0.25f, 5, 1).SetEase(Ease.InOutSine).OnComplete(() => { Turns.transform.localScale = Vector3.one; });

        App.Audio.PlayShot(Sound.bomb_spawn, 0.05f, 0.2f);
        var vfxTrailParticle = vfxTrail.GetComponentInChildren<ParticleSystem>();
        vfxTrailParticle.Play();

        // The Vector2 cast sets z to 0, replacing the pool's spawn z.
        vfxTrail.transform.position = (Vector2)Turns.transform.position;
        vfxTrail.transform
            .DOMoveBizierVertical(endWorldPosition, 0.35f, Utils.General.UnityUtils.Random.RandomBool(), 1)
            .SetEase(Ease.OutSine)
            .OnComplete(() =>{
                var vfxShine = _VFXShinePool.GetFromPool();
                if (vfxShine == null)
                {
                    if (endPosition != null)
                        endPosition();
                    return;
                }

                vfxShine.transform.position = vfxTrail.transform.position;
                var vfxShineParticle = vfxShine.GetComponent<ParticleSystem>();
                vfxShineParticle.Play();

                // The last argument false makes these delays follow Time.timeScale; after them the
                // trail and shine are hidden, moved back to their local origin and their tweens
                // killed.
                DOVirtual.DelayedCall(0.45f, () => {
                    vfxTrail.gameObject.SetActive(false);
                    vfxTrail.transform.localPosition = Vector3.zero;
                    vfxTrail.transform.DOKill(false);
                }, false);

                DOVirtual.DelayedCall(1f, () => {
                    vfxShine.gameObject.SetActive(false);
                    vfxShine.transform.localPosition = Vector3.zero;
                    vfxShine.transform.DOKill(false);
                }, false);

                if (endPosition != null)
                    endPosition();
            });
    }

    /// <summary>
    /// With all 20 coin effects in use the coin is dropped and the counter is not incremented.
    /// </summary>
    public void ShootCoin(Vector2 fromWorldPosition)
    {
        GameObject vfx = _VFXCoinPool.GetFromPool();
        if (vfx == null) return;

        StartCoroutine(ShootCoinCoorutine(vfx, fromWorldPosition));
    }

    /// <summary>
    /// The coin fades in from alpha 0.2 and grows from 0.35 scale while flying for 1 s to the coin
    /// icon, then adds one to the number in CoinText; int.Parse throws if the text is not an
    /// integer.
    /// </summary>
    IEnumerator ShootCoinCoorutine(GameObject vfx, Vector2 fromPos)
    {
        IsAnimatingCounter++;
        
        var vfxImage = vfx.GetComponent<Image>();
        vfxImage.enabled = true;
        vfxImage.DOKill(false);
        vfxImage.color = Color.white;
        vfxImage.DOFade(0.2f, 0.35f).From();

        vfx.transform.position = new Vector3(fromPos.x, fromPos.y, 0);
        vfx.transform.localScale = Vector3.one;
        vfx.transform.DOScale(Vector3.one * 0.35f, 0.65f).From();

        // Both ends get z 0 so the depth ramp that GetPath writes starts from 0.
        Vector3 fromPoint = vfx.transform.position;
        Vector3 toPoint = ImageCoin.transform.position;
        fromPoint.z = 0;
        toPoint.z = 0;
        var path = GetPath(vfx, fromPoint, toPoint);

        yield return vfx.transform.DOPath(path, 1f, PathType.Linear, PathMode.Ignore, 10, Color.cyan).WaitForCompletion();

        vfxImage.enabled = false;
        CoinText.text = (int.Parse(CoinText.text) + 1) + "";
        VFXShineCoin.Play();
        while (VFXCoin.GetComponentInChildren<ParticleSystem>().IsAlive()) yield return null;

        vfx.gameObject.SetActive(false);
        IsAnimatingCounter--;
    }

    /// <summary>
    /// Staggers chips from one match so they leave one by one. A match of three is sorted by X
    /// ascending, then Y descending, at 0.1 s per position: the third chip waits 0.2 s. Other
    /// matches keep their order at 0.07 s per position: the fourth waits 0.21 s. Non-match touches
    /// and non-chip objects fly at once.
    /// </summary>
    public void ShootChips(BoardObject boardObject, int delta)
    {
        if (boardObject.GetComponent<BoardChip>() != null)
        {
            TouchArgs touchArgs = boardObject.GetComponent<BoardChip>().LastTouch;

            float delayMatch3 = 0.1f;
            float delayMatch4 = 0.07f;

            if (touchArgs.type == TouchType.Match && touchArgs.match != null)
            {
                var isMatch3 = touchArgs.match.Count == 3;
                float delay = isMatch3 ? delayMatch3 : delayMatch4;

                List<Cell> matchList = isMatch3 ? touchArgs.match.OrderBy(cell => cell.X).ThenByDescending(cell => cell.Y).ToList() : touchArgs.match;
                delay = delay * matchList.IndexOf(boardObject.Cell);

                ShootChip(boardObject, delay, delta);
            }
            else
            {
                ShootChip(boardObject, 0, delta);
            }
        }
        else
            ShootChip(boardObject, 0, delta);
    }

    #region ShootChip's

    /// <summary>
    /// Nothing happens in the coin state. Hidden objects change their target view by delta at once,
    /// with no flight.
    /// </summary>
    void ShootChip(BoardObject boardObject, float delay, int delta)
    {
        if (IsCoinState) return;

        var targetView = GetTargetView(boardObject);

        if (boardObject.IsHidden)
            targetView.Change(delta);
        else
            StartCoroutine(ShootChipCoroutine(boardObject, delay, delta));
    }

    /// <summary>
    /// The target and its view are looked up before the delay, and the path uses the start and view
    /// positions at that moment. The effect prefab needs children named "Body" and "Shadow"; the
    /// shadow starts fully transparent.
    /// </summary>
    IEnumerator ShootChipCoroutine(BoardObject boardObject, float delay, int delta)
    {
        IsAnimatingCounter++;

        var target = App.LevelManager.Board.GetTargetFor(boardObject);
        var targetView = GetTargetView(boardObject);

        Sprite flyImage = boardObject.FlyImage;
        var fx = _VFXBoardTargetPool.GetFromPool();
        // With more than 64 pieces flying at once no effect is free, so this one lands at once.
        if (fx == null)
        {
            targetView.Change(-1);
            App.OnLevelTargetChanged.Invoke(target, delta);
            IsAnimatingCounter--;
            yield break;
        }
        fx.transform.position = boardObject.transform.TransformPoint(boardObject.FlyPosition);

        GameObject body = fx.transform.Find("Body").gameObject;
        GameObject shadow = fx.transform.Find("Shadow").gameObject;
        body.GetComponent<Image>().sprite = flyImage;
        shadow.GetComponent<Image>().sprite = flyImage;
        shadow.GetComponent<Image>().color = Color.clear;

        var path = LevelPanel.GetPath(boardObject.gameObject, fx.transform.position, targetView.transform.position);

        yield return new WaitForSeconds(delay);

        float time = 1.1f;
        float timeToFade = 0.3f;

        // A rune first slides for 0.15 s to the path's first point, which GetPath pushes toward
        // the cell ahead, then follows the path in the remaining 0.95 s.
        if (boardObject.Type == BoardObjectType.Rune)
        {
            float timeOffset = 0.15f;

            Sequence seq = DOTween.Sequence();
            seq.target = fx.transform;

            seq.Append(fx.transform.DOMove(path[0], timeOffset, false));
            seq.Insert(timeOffset, fx.transform.DOPath(path, time - timeOffset, PathType.Linear, PathMode.Full3D, 10, Color.magenta).SetEase(Ease.Linear));
        }
        else
        {
            fx.transform.DOPath(path, time, PathType.Linear, PathMode.Full3D, 10, Color.magenta).SetEase(Ease.Linear);
        }

        // The shadow fades in to 0.155 over 0.3 s and drops to local y -180 in the first 0.55 s.
        // The appended move starts at 0.55 s and raises it to -40 by 1.1 s, and the fade-out runs
        // from 0.8 s to 1.1 s, so the shadow is clear when the piece lands.
        Sequence seqShadow = DOTween.Sequence();
        seqShadow.target = shadow.transform;

        seqShadow.Insert(0f, shadow.GetComponent<Image>().DOFade(0.155f, timeToFade));
        seqShadow.Insert(0f, shadow.transform.DOLocalMoveY(-180f, time / 2f, false).SetEase(Ease.Linear));
        seqShadow.Append(shadow.transform.DOLocalMoveY(-40, time / 2f, false).SetEase(Ease.Linear));
        seqShadow.Insert(time - timeToFade, shadow.GetComponent<Image>().DOFade(0f, timeToFade));

        // After the full flight the view is lowered by exactly one and the target event gets
        // delta, the same order as the no-pool branch above.
        yield return new WaitForSeconds(time);

        fx.SetActive(false);

        targetView.Change(-1);
        App.Audio.Play(Sound.gems_collision_1, 0.05f);

        App.OnLevelTargetChanged.Invoke(target, delta);
        IsAnimatingCounter--;
    }

    /// <summary>
    /// Builds four control points, samples a Bezier curve through them and resamples it to 30
    /// points with rising z. Objects without a BoardObject, such as coins, get a random arc; runes
    /// start moving toward the cell ahead; board objects level with the target get a higher loop.
    /// </summary>
    static public Vector3[] GetPath(GameObject go, Vector3 fromPoint, Vector3 toPoint)
    {
        var boardObject = go.GetComponent<BoardObject>();

        Vector3 fromPos = fromPoint;
        Vector3 toPos = toPoint;

        // pos1 lies past the start by half the horizontal gap at the target's height, and pos0
        // mirrors the start vertically about the target's height. From (0,0) to (2,4): pos1 =
        // (-1,4), pos0 = (0,8).
        Vector3 pos1 = new Vector3((fromPos.x) + ((fromPos.x - toPos.x) / 2), toPos.y);
        Vector3 pos0 = new Vector3((fromPos.x), toPos.y + toPos.y - fromPos.y);

        Vector3[] points;
        if (boardObject && boardObject.Type == BoardObjectType.Rune)
        {
            float startOffset = 0.45f, scaleTimes = 2;

            Cell cell = boardObject.Cell;
            Vector3 runeOffsetToMove;
            // The step from the cell to the cell ahead sets the direction: the start moves 0.45
            // steps along it and pos1 lies two steps beyond that.
            runeOffsetToMove = new Vector3(cell.Ahead1.X - cell.X, cell.Ahead1.Y - cell.Y, 0);
            fromPos += runeOffsetToMove * startOffset;
            pos1 = fromPos + (runeOffsetToMove * scaleTimes);

            points = new[] { fromPos, pos1, Vector3.zero, toPos };
        }
        else if (boardObject && Math.Abs(fromPos.y - toPos.y) < 0.8f)
        {
            // The peak sits between pos1 and pos0 at 0.6 of their summed heights, and pos3 mirrors
            // the start about it. From (0,0) to (2,0.5): pos1 = (-1,0.5), pos0 = (0,1), peak =
            // (-0.5,0.9), pos3 = (0,1.8).
            var heightReverseCurve = new Vector3((pos1.x + pos0.x) / 2, (pos1.y + pos0.y) * 0.6f);
            var pos3 = new Vector3(fromPos.x, heightReverseCurve.y + heightReverseCurve.y - fromPos.y);

            points = new[] { fromPos, heightReverseCurve, pos3, toPos };
        } 
        else if (boardObject == null)
        {
            // Scales the target height by 1.3 to 1.75 and places the bend between the target's x
            // (factor 0) and the start's x (factor 1).
            float height = UnityEngine.Random.Range(1.3f, 1.75f);
            float reverseCurveWidth = UnityEngine.Random.Range(0.5f, 1f);
            var heightReverseCurve = new Vector3(toPos.x + (fromPos.x - toPos.x) * reverseCurveWidth, toPos.y * height);

            points = new[] { fromPos, heightReverseCurve, Vector3.zero, toPos };
        }
        else
        {
            points = new[] { fromPos, pos1, pos0, toPos };
        }

        var bezierPath = BezierCurveUtil.GetBezierCurve(points, 300, false);
        var path = BezierCurveUtil.ResampleBezierCurve(bezierPath, 30);

        //workaround for z index
        float z = fromPoint.z;

        // Board objects rise 4.2 per point for the first five points. From index 5 to 24 they add
        // i divided by a growing divisor: 5/2 = 2.5, 6/3 = 2, 7/4 = 1.75. After that they add 2.3
        // per point. The divisor is a float, so this is not integer division.
        float zStep = 4.2f;
        float zDivisor = 2;
        float zEndStep = 2.3f;

        if (boardObject != null)
            for (int i = 0; i < path.Length; i++)
            {
                if (i < 5) { z += zStep; path[i].z = z; }
                else if (i < 25) { z += i / zDivisor; path[i].z = z; zDivisor += 1; }
                else { z += zEndStep; path[i].z = z; }
            }
        else
            for (int i = 0; i < path.Length; i++)
            {
                // Objects without a BoardObject rise 2.5 for points 0 to 4, 4.2 for 5 to 9, 3.25
                // for 10 to 14, 2.25 for 15 to 24 and 1.5 after that.
                if (i < 5) { z += 2.5f; path[i].z = z; }
                else if (i < 10) { z += zStep; path[i].z = z; }
                else if (i < 15) { z += 3.25f; path[i].z = z; }
                else if (i < 25) { z += 2.25f; path[i].z = z; }
                else { z += 1.5f; path[i].z = z; }
            }

        return path;
    }

    /// <summary>
    /// Only active views are checked, and Target1 wins when both match; null when neither does.
    /// </summary>
    private BoardTargetView GetTargetView(BoardObject boardObject)
    {
        if (Target1.gameObject.activeInHierarchy && Target1.Target.IsMatch(boardObject))
            return Target1;
        if (Target2.gameObject.activeInHierarchy && Target2.Target.IsMatch(boardObject))
            return Target2;

        return null;
    }
    #endregion

    /// <summary>
    /// Kept so the blink is built only once while active and can be stopped later.
    /// </summary>
    Tweener turnScaleTween;
    Tweener turnFadeTween;

    /// <summary>
    /// While active, the counter scales to 0.9 and back over 0.5 s and fades from 0.9 to 0.65 alpha
    /// and back. Each OnComplete restarts its tween, so the blink never ends on its own.
    /// Deactivating removes those callbacks so each tween ends after its current cycle and is
    /// auto-killed, and clearing the fields lets the next activation build new tweens. The scale
    /// and colour are restored by ResetTurnsAnimation, not here.
    /// </summary>
    void SetTurnsBlinkAnimation(bool active)
    {
        if (active)
        {
            float duration = 0.25f;
            if (turnScaleTween == null)
                turnScaleTween = Turns.transform.DOScale(Vector3.one * 0.9f, duration).SetLoops(2, LoopType.Yoyo).OnComplete(() => { turnScaleTween.Restart(); });


            Turns.color = new Color(1, 1, 1, 0.9f);

            if (turnFadeTween == null)
                turnFadeTween = Turns.DOFade(0.65f, duration).SetLoops(2, LoopType.Yoyo).OnComplete(() => { turnFadeTween.Restart(); });
        }
        else
        {
            if (turnScaleTween != null)
            {
                turnScaleTween.OnComplete(null).SetAutoKill(true);
                turnScaleTween = null;
            }

            if (turnFadeTween != null)
            {
                turnFadeTween.OnComplete(null).SetAutoKill(true);
                turnFadeTween = null;
            }
        }
    }

    #region ANIMATION
    bool IsCoinState
    {
        get
        {
            // Only checks the current state of animator layer 0 by name.
            return animator.GetCurrentAnimatorStateInfo(0).IsName("LevelPanelToCoinState");
        }
    }
    #endregion

    /// <summary>
    /// The VFXShine child is always hidden first. When activated, the icon is shown fully
    /// transparent, fades in over 0.8 s after the delay, and only then shows the shine again; when
    /// deactivated, the icon is hidden at once.
    /// </summary>
    public void SetActivateRocketIcon(bool active, float delay = 2.5f)
    {
        App.Log(this, "SetActivateRocketIcon active {0} delay {1}", active, delay);
        var vfx = BoosterDoubleRocketImage.transform.Find("VFXShine").gameObject;
        vfx.SetActive(false);

        if (active)
        {
            BoosterDoubleRocketImage.gameObject.SetActive(true);
            BoosterDoubleRocketImage.DOKill(false);
            BoosterDoubleRocketImage.color = new Color(
                BoosterDoubleRocketImage.color.r,
                BoosterDoubleRocketImage.color.g,
                BoosterDoubleRocketImage.color.b,
                0);

            BoosterDoubleRocketImage.DOFade(1f, 0.8f).SetEase(Ease.OutSine).SetDelay(delay).OnComplete(() =>
            {
                vfx.SetActive(true);
            });
        }
        else
        {
            BoosterDoubleRocketImage.gameObject.SetActive(false);
        }

    }
}
