/*
 * Holds one gift item view's data; AcceptGiftPopup.SetItem matches ItemName and Amount.
 */
using UnityEngine;

public class AcceptGiftPopupItem : MonoBehaviour
{
    public string ItemName;
    public int Amount;
    public string DescriptionKey;
}
