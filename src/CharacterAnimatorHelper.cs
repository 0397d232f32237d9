/*
 * Turns calls on this component into C# events that Character subscribes to; each event starts
 * with an empty handler, so raising it needs no null check.
 */
using UnityEngine;

public class CharacterAnimatorHelper : MonoBehaviour
{
    public event System.Action<bool> OnShadowVisibleChange = x => { };
    public void SetShadowVisible(int isVisible) {

        // Only 1 means visible; any other int hides the shadow.
        OnShadowVisibleChange(isVisible == 1);
    }


    public event System.Action<string> OnActiveGameObject = x => { };
    public void ActiveGameObject(string path)
    {

        OnActiveGameObject(path);
    }

    public event System.Action<string> OnDeactiveGameObject = x => { };
    public void DeactiveGameObject(string path)
    {
        OnDeactiveGameObject(path);
    }
    
    private Animator m_Animator;

    public Animator Animator
    {
        get
        {
            if (m_Animator != null)
            {
                return m_Animator;
            }
            else
            {
                return m_Animator = GetComponent<Animator>();
            }
        }
    }
}
