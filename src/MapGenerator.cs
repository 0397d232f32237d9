using System;
using System.Collections.Generic;
using UnityEngine;


public class MapGenerator : MonoBehaviour
{

    // Put your sprites in this folder & click to generate button
    public UnityEngine.Object SpritesFolder;

    public int GridX;
    public int GridY;

    [HideInInspector]
    public bool IsDirty;

    public List<Sprite> Sprites = new List<Sprite>();

    public List<SpriteRenderer> SpriteRenderers = new List<SpriteRenderer>();

    /// <summary>
    /// Starts as an empty delegate so it can be invoked without a null check.
    /// </summary>
    public Action OnMapGenerated = delegate { };
}
