/*
 * Empty Toggleble section that adds nothing to its base class.
 */
using UnityEngine;

public class SettingsPopupSectionLanguages : Toggleble
{
}
