/*
 * Shows a reward as an icon plus text. Setting Item picks the sprite whose Item.Enum name matches
 * the string, and setting Text writes into every TextMeshProUGUI below this object. Both setters
 * refresh only when the value actually changes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Отображает награду из передаваемой строки.
/// </summary>
public class RewardView : MonoBehaviour
{
   [System.Serializable]
   public class SpriteItem
   {
      public Item.Enum Item;
      public Sprite Sprite;
   }
   
   [SerializeField]
   private List<SpriteItem> sprites;
   
   /// <summary>
   /// Отображаемый текст.
   /// </summary>
   [SerializeField]
   private string text;
   public string Text
   {
      get { return text; }
      set
      {
         if (text != value)
         {
            text = value;
            RefreshText();
         }
      }
   }
   
   /// <summary>
   /// Банк, который определяет какой будет использован спрайт.
   /// </summary>
   [SerializeField]
   private string item;
   public string Item
   {
      get { return item; }
      set
      {
         if (item != value)
         {
            item = value;
            RefreshIcon();
         }
      }
   }

   private void RefreshIcon()
   {
      foreach (var spriteItem in sprites)
      {
         // The enum name must match the string exactly; with duplicate entries the last match
         // wins, and no match leaves the current sprite.
         if (item == spriteItem.Item.ToString())
         {
            // Only the first Image found on this object or its children receives the sprite.
            GetComponentInChildren<Image>().sprite = spriteItem.Sprite;
         }
      }
   }

   private void RefreshText()
   {
      var texts = GetComponentsInChildren<TextMeshProUGUI>();
      foreach (var outputText in texts)
      {
         outputText.text = text;
      }
   }
}
