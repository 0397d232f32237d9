/*
 * Puts the localized string for Key and Args into the TextMeshProUGUI and PopupHeader components
 * on its own GameObject, then rebuilds their layouts. It translates on enable, on start, after
 * inspector edits and, in play mode, whenever App.OnLocaleChanged fires. SetKey and SetArgs change
 * the input and translate at once. Outside play mode the locale picked in the inspector is passed
 * to App.Translate, so each language can be previewed in the editor.
 */
using System;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[ExecuteAlways]
public class Translater : MonoBehaviour
{
    private enum Locale
    {
        EN,
        RU,
        DE,
        FR,
        IT
    }

    static Locale sLanguage;

    [SerializeField]
    [Title("Проверить локаль")]
    private Locale Language;

    public string Key;
    public string[] Args;

    Type[] m_SupportedComponentsTypes = new [] { typeof(TextMeshProUGUI), typeof(PopupHeader)};
    
    private void Start()
    {
        // The event is subscribed only in play mode; OnDestroy removes the handler in either case.
        if (Application.isPlaying)
        {
            App.OnLocaleChanged+=Translate;
        }
        Translate ();
    }
     
    private void OnValidate()
    {
	    sLanguage = Language;

        Translate();
    }

    private void OnEnable()
    {
        // OnEnable runs before Start, so the first activation translates twice.
        Translate();
    }

    private void OnDestroy()
    {
        App.OnLocaleChanged-=Translate;
    }

    /// <summary>
    /// Применяет перевод для компонентов.
    /// </summary>
    public void Translate()
    {
        TranslateAllComponents();
    }

    public void SetArgs(params string[] args)
    {
        Args = args;
        Translate();
    }

    public void SetKey(string key)
    {
        Key = key;
        Translate();
    }
    
    /// <summary>
    /// Применит локаль ко всем поддержанным компонентам.
    /// Поддержанные компоненты указаны в m_SupportedComponentsTypes.
    /// </summary>
    private void TranslateAllComponents()
    {
	    // In play mode a null locale is passed, which leaves the choice to App.Translate.
	    var locale = Application.isPlaying ? null : Language.ToString();
	    
	    var text = App.Translate(Key, locale, Args);

        var components = GetComponents(typeof(Component));

        foreach (var component in components)
        {
            foreach (var supportedType in m_SupportedComponentsTypes)
            {
                // Types are compared exactly, so a subclass of a supported type is not translated.
                if (component.GetType() == supportedType)
                {
                    TranslatableComponent(component, text);
                }
            }
        }
    }

    /// <summary>
    /// Установка перевода для одного компонента.
    /// </summary>
    private void TranslatableComponent(Component component, string text)
    {
        if (component.GetType() == typeof(TextMeshProUGUI))
        {
	        var textComponent = ((TextMeshProUGUI)component);
            textComponent.text = text;
            // Применяем изменения к лэйаут группе, если есть.
            LayoutRebuilder.ForceRebuildLayoutImmediate(textComponent.GetComponent<RectTransform>());
            // The parent is rebuilt after the component itself, so a containing layout group picks
            // up the new text size.
            LayoutRebuilder.ForceRebuildLayoutImmediate(textComponent.transform.parent.GetComponent<RectTransform>());
        }
        
        if (component.GetType() == typeof(PopupHeader))
        {
	        var popupHeader = ((PopupHeader)component);
	        popupHeader.Text = text;
            // Применяем изменения к лэйаут группе, если есть.
            LayoutRebuilder.ForceRebuildLayoutImmediate(popupHeader.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(popupHeader.transform.parent.GetComponent<RectTransform>());
        }
    }
}
