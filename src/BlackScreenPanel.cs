using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Попап для померкания при затемнении экрана.
/// </summary>
public class BlackScreenPanel : BasePanel
{
    /// <summary>
    /// Иконка чёрного экрана.
    /// </summary>
    [SerializeField]
    private Image blackScreen;
    
    [SerializeField, Range(0f, 1f)]
    private float m_Value;
    
    /// <summary>
    /// Установка/получение прозрачности фона.
    /// </summary>
    public float Value
    {
        get => m_Value;
        set
        {
            m_Value = value;
            var color = blackScreen.color;
            color.a= value;
            blackScreen.color = color;
        }
    }

    /// <summary>
    /// Keeps the image alpha in step with the Inspector slider.
    /// </summary>
    private void OnValidate()
    {
        Value = m_Value;
    }

    /// <summary>
    /// Затемнение с ожиданием.
    /// </summary>
    public YieldInstruction  FadeIn(float time = 0.25f)
    {
        // Registered with App.UI before the tween starts; FadeOut makes the matching call with 0
        // once it ends.
        App.UI.Get<BlackScreenPanel>().Require(this, 1);
        // Always starts from fully transparent; yield the result in a coroutine to wait for the
        // fade.
        return (DOVirtual.Float(0, 1, time, v => { Value = v; }).WaitForCompletion());
    }

    /// <summary>
    /// Осветление с ожиданием.
    /// </summary>
    public YieldInstruction FadeOut(float time = 0.25f)
    {
        // Always starts from fully opaque, whatever Value is now.
        return  DOVirtual.Float(1, 0, time, v => { Value = v; })
            .OnComplete(() =>
            {
                App.UI.Get<BlackScreenPanel>().Require(this, 0);
            }).WaitForCompletion();
    }
}
