/*
 * Tints characters standing inside this trigger toward the zone sprite's color and fades them back
 * to white after they leave. Enter and exit callbacks move characters between an inside list and a
 * fade-out list, and Update eases each list by a seventh of the remaining difference every frame.
 */
using System.Collections.Generic;
using UnityEngine; 

public class CharracterPlayerColorZone : MonoBehaviour {
    private SpriteRenderer m_SpriteRenderer;

    private SpriteRenderer SpriteRenderer {
      get { return m_SpriteRenderer != null ? m_SpriteRenderer : m_SpriteRenderer = GetComponent<SpriteRenderer>(); }
    }

    private List<Character> CurrentCollisionList = new List<Character>();
    /// <summary>
    /// Divisor for the per-frame easing step: with Color.r at 0.3 and a target of 1, one frame adds
    /// (1-0.3)/7 = 0.1.
    /// </summary>
    private const int kof = 7;
    private List<Character> OutList = new List<Character>();
   
    void Update() { 
        foreach (var character in CurrentCollisionList) {
           character.ColorNoShadow += new Color((SpriteRenderer.color.r - character.Color.r)/kof, (SpriteRenderer.color.g - character.Color.g)/kof,  (SpriteRenderer.color.b - character.Color.b)/kof);
        }
      
        for (var index = 0; index < OutList.Count; index++) {
            var character = OutList[index];
            character.Color += new Color((1 - character.Color.r) / kof, (1 - character.Color.g) / kof, (1 - character.Color.b) / kof);
            // Only the red channel decides when the fade is done; the color is then snapped to
            // exact white and the character is dropped from the fade list.
            if (character.Color.r >= 0.99f) {
                character.Color = Color.white;
                OutList.Remove(character);
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other) {
        var character = other.GetComponent<Character>();
        if (character != null && !CurrentCollisionList.Contains(character)) { CurrentCollisionList.Add(character); }
    }
   
    void OnTriggerExit2D(Collider2D other) {
        var character = other.GetComponent<Character>();
        if (character == null) { return; }
        if (CurrentCollisionList.Contains(character)) { CurrentCollisionList.Remove(character); }
        if (!OutList.Contains(character)) { OutList.Add(character); }
    }
}
