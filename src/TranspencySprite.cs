/*
 * Puts a sprite onto its own unlit material and keeps that material's colour in step with the
 * renderer colour. Reset assigns the material and sorting layer. Update compares the renderer
 * colour with a cached copy and pushes it to the shader only when it differs.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class TranspencySprite : MonoBehaviour
{
    private SpriteRenderer m_SpriteRenderer;
    private SpriteRenderer spriteRenderer
    {
        get
        {
            if (m_SpriteRenderer != null)
                return m_SpriteRenderer;

            return m_SpriteRenderer = GetComponent<SpriteRenderer>();
        }
    }

    private Material m_Material;
    private Material material
    {
        get
        {
            if (m_Material != null)
                return m_Material;

            // Each component instance creates its own material from the shader, the first time the
            // property is read.
            return m_Material = new Material(Shader.Find(SHADER_NAME));
        }
    }

    const string SHADER_NAME = "Unlit/Simple";
    const string MaterialColorKey = "_Color";

    private Color m_CashedColor = Color.white;

    private void Update()
    {
        // Comparing with the cached colour keeps the material write off every frame where nothing
        // changed.
        if (spriteRenderer.color != m_CashedColor)
        {
            UpdateAlpha();
        }
    }

    public void Start()
    {
        Reset();
    }

    public void Reset()
    {
        spriteRenderer.sharedMaterial = material;
        spriteRenderer.sortingLayerName = "Default";
        spriteRenderer.sortingLayerID = 0;

        UpdateAlpha();
    }

    private void UpdateAlpha()
    {
        m_CashedColor = spriteRenderer.color;

        // The renderer colour, alpha included, reaches the shader through this material property.
        spriteRenderer.sharedMaterial.SetColor(MaterialColorKey, m_CashedColor);
    }
}
