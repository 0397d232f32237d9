/*
 * Once a map is generated, gives every generated sprite renderer a transparency component and
 * moves it to local z of 0.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MapGeneratorAddTransparency : MonoBehaviour
{

    private MapGenerator m_MapGenerator;
    public MapGenerator MapGenerator
    {
        get
        {
            if (m_MapGenerator != null)
                return m_MapGenerator;

            return m_MapGenerator = GetComponent<MapGenerator>();
        }
    }

    private void Update()
    {
        // The getter caches the component, so this subscription happens on the first Update that
        // finds a generator.
        if (m_MapGenerator == null)
            MapGenerator.OnMapGenerated += OnMapGenerated;
    }

    void OnMapGenerated()
    {
        foreach (var pItem in MapGenerator.SpriteRenderers)
        {
            pItem.gameObject.AddComponent<TranspencySprite>();
            pItem.gameObject.transform.localPosition = pItem.gameObject.transform.localPosition.WithNewZ(0);
        }
    }

}
