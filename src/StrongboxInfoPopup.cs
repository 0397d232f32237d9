/*
 * Popup that adds nothing to BasePopup beyond an empty constructor.
 */
using UnityEngine;

public class StrongboxInfoPopup : BasePopup
{
    public StrongboxInfoPopup()
    {
    }
}
