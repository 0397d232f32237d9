/*
 * Animates two shine images without end: they spin in opposite directions and pulse their alpha on
 * different periods, so their overlap keeps changing. Everything is started once in Start.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StrongboxVFX : MonoBehaviour
{
    [SerializeField] private Image m_Shine1;
    [SerializeField] private Image m_Shine2;
        
    [SerializeField] private float m_RotateCycle = 15f;
    [SerializeField] private float m_FadeCycle1 = 2;
    [SerializeField] private float m_FadeCycle2 = 2.5f;
    [SerializeField] private float m_Fade = 0.8f;

    private void Start()
    {
        // LocalAxisAdd with Incremental loops adds another full turn on each cycle, so the spin
        // never snaps back.
        m_Shine1.transform.DORotate(new Vector3(0, 0, 360), m_RotateCycle, RotateMode.LocalAxisAdd)
            .SetLoops(-1, LoopType.Incremental);
        m_Shine2.transform.DORotate(new Vector3(0, 0, -360), m_RotateCycle, RotateMode.LocalAxisAdd)
            .SetLoops(-1, LoopType.Incremental);
            
        // Yoyo fades each shine to m_Fade and back; the 2 and 2.5 second periods drift in and out
        // of phase.
        m_Shine1.DOFade(m_Fade, m_FadeCycle1).SetLoops(-1, LoopType.Yoyo);
        m_Shine2.DOFade(m_Fade, m_FadeCycle2).SetLoops(-1, LoopType.Yoyo);
    }
}
