/*
 * Fills its CellData with this object's GameObject, Button and Image, plus the Image's current
 * sprite, for the rest of the editor to use. Does nothing when data is null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EditorScene
{
    public class BoardEditorObject : MonoBehaviour
    {
        public EditorController.CellData data;

        public void Init()
        {
            if (data != null)
            {
                data.gameObject = gameObject;
                data.button = GetComponent<Button>();
                data.image = GetComponent<Image>();
                data.sprite = data.image.sprite;
            }
        }
    }
}
