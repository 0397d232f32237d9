/*
 * Drives a map character: moves it with a PolyNavAgent, feeds the agent's speed to the animator's
 * MoveSpeed, and tints every skinned mesh material and the shadow through SetColor. Each Update
 * eases AlphaChannel toward FadeTo, and its setter reapplies the colour with that alpha, so fading
 * works by changing FadeTo, which popup events set to 0 or 1. Start also subscribes to
 * CharacterAnimatorHelper events that toggle the shadow and child objects.
 */
using UnityEngine;
using DG.Tweening;

public class Character : MapObject
{
	private const string SHADER_COLOR_KEY = "_Color";
	
	[Space(5)]
	public Transform Avatar3d;
	
	[SerializeField] private CharacterAnimatorHelper m_AnimatorHelper;
	[SerializeField] private SpriteRenderer m_shadow;
	[SerializeField] private SkinnedMeshRenderer[] m_skinnedMeshRenderers;
	
	private PolyNavAgent m_agent;
	[SerializeField]
	protected Animator m_animator;

	[Space(10)]
	[Header("Character")]
	public Vector2 SpeechPanelOffset = new Vector2 (0,1.35f);

	[SerializeField]
	private Color m_color = Color.white;

	/// <summary>
	/// Recolours the meshes but leaves the shadow alone.
	/// </summary>
	public Color ColorNoShadow
	{
		get
		{
			return m_color;
		}
		set
		{
			m_color = value;

			SetColor(m_color, false);
		}
	}
	
	public Color Color
	{
		get
		{
			return m_color;
		}
		set
		{
			m_color = value;

			SetColor(m_color);
		}
	}
	
	public SkinnedMeshRenderer[] SkinnedMeshRenderers
	{
		get
		{
			return m_skinnedMeshRenderers;
		}
	}
    #region Alpha Channel
    [Space(10)]
    [Range(0, 1), SerializeField] private float m_AlphaChannel = 1;
    public float FadeTo = 1;
    /// <summary>
    /// Recolours meshes and shadow with this alpha; m_color's own alpha is not changed.
    /// </summary>
    public float AlphaChannel
    {
        set
		{
			m_AlphaChannel = value;
            Fade(m_AlphaChannel);
		}

		get
		{
			return m_AlphaChannel;
		}
	}
    #endregion
    public PolyNavAgent Agent
	{
		get
		{
			if (m_agent != null)
			{
				return m_agent;
			}
			else
			{
				return m_agent = GetComponent<PolyNavAgent>();
			}
		}
	}
	
	public Animator AnimatorCharacter
	{
		get
		{
			return m_animator;
		}
	}

    public bool IsVisible
    {
        get
        {
            // Below 0.1 alpha the character counts as hidden.
            return AlphaChannel >= 0.1f;
        }
    }

    protected virtual void Start()
    {
        FadeOut();
        App.OnPopupOpened += FadeByPopup;
        App.OnPopupClosed += FadeByPopup;

        var a = AnimatorCharacter.avatar.isValid;
		
		if (m_AnimatorHelper != null)
        {
            m_AnimatorHelper.OnShadowVisibleChange += SetShadowInvisible;

            m_AnimatorHelper.OnActiveGameObject += ActiveGameObject;
            m_AnimatorHelper.OnDeactiveGameObject += DeactiveGameObject;

        }
    }

    void OnDestroy()
    {
        App.OnPopupOpened -= FadeByPopup;
        App.OnPopupClosed -= FadeByPopup;
    }

    protected virtual void Update()
	{
		UpdateAvatar();
	}
	
	public bool IsMoving
	{
		get
		{
			return Agent.hasPath;
		}
	}
	
	public void MoveTo(Vector2 worldPoint)
	{
		if (Agent == null)
		{
			return;
		}
		
		// Failure to find a path is only logged.
		bool success = Agent.SetDestination (worldPoint);

		if (!success)
		{
			Debug.LogFormat("Character '{0}': can't get path to point {1}", name, worldPoint);
		}
	}

    protected void SetColor(Color _color, bool shadow = true)
    {
		if (this == null)
		{
			Destroy(this);

			return;
		}

        if (m_skinnedMeshRenderers == null)
        {
            return;
        }
        foreach (var item in m_skinnedMeshRenderers)
        {
            // Accessing .material gives each renderer its own material instance, so the tint
            // doesn't reach others sharing it.
            item.material.SetColor(SHADER_COLOR_KEY, _color);
        }
        // The shadow gets half the alpha and is skipped while IsShadowVisible is false.
        if (shadow && IsShadowVisible)
        {
            _color.a *= 0.5f;
            m_shadow.color = _color;
        }
    }
    bool IsShadowVisible = true;

    public void SetShadowInvisible(bool isVisible)
    {
        IsShadowVisible = isVisible;
        m_shadow.DOKill();
        // Killing running tweens first stops them competing; true fades to 0.5 alpha, false to 0,
        // over 0.1 s.
        m_shadow.DOFade(isVisible ? 0.5f : 0f, 0.1f);
    }

    #region TEMP

    public void ActiveGameObject(string path)
    {
        try
        {
            // transform.Find returns null for a missing path; the resulting exception is caught
            // and logged.
            transform.Find(path).gameObject.SetActive(true);
        }
        catch
        {
            App.LogException(this, "ActiveGameObject can't find object by path : " + path);
        }
    }

    public void DeactiveGameObject(string path)
    {
        try
        {
			transform.Find(path).gameObject.SetActive(false);
        }
        catch
        {
            App.LogException(this, "ActiveGameObject can't find object by path : " + path);
        }
    }

    #endregion
    protected void UpdateAvatar()
    {
        if (Agent != null)
        {
            WalkSpeed(Agent.currentSpeed);
        }
        // Covers a fifth of the remaining distance per frame, e.g. 0 toward 1 gives 0.2, 0.36,
        // 0.488, so speed depends on frame rate.
        AlphaChannel += (FadeTo - AlphaChannel) / 5;
    }

    void FadeByPopup(BasePopup popup)
    {
        // With no popup on top the character returns to full visibility; any popup fades it away.
        if (App.UI.GetTopmostPopup() == null)
        {
            FadeOut();
        }
        else
        {
            FadeIn();
        }
    }

    void FadeIn()
    {
        // This 0.35 holds only until the next UpdateAvatar recomputes the colour from
        // m_AlphaChannel.
        Fade(0.35f);
        FadeTo = 0;
    }

    void FadeOut()
    {
        FadeTo = 1;
    }
    public void Fade(float percentValue)
    {
        var color = Color;
        color.a = percentValue;
        SetColor(color,true);
    }
    #region METHODS

    public void WalkSpeed(float speed)
    {
        m_animator.SetFloat("MoveSpeed", speed);
    }

    public void SetAnimationTrigger(string name, bool value)
    {
        m_animator.SetBool (name, value);
    }

    #endregion

    protected void Say(string message, float autoHideTime = 2.0f)
    {
        // The shared SpeechPanel follows this transform at SpeechPanelOffset and is kept inside
        // the camera view.
        App.UI.Get<SpeechPanel>().SetFollowTarget(transform,SpeechPanelOffset);
        App.UI.Get<SpeechPanel>().Show(message, autoHideTime);
        App.UI.Get<SpeechPanel>().HoldWithinCamera(true);
    }

}
