// Stand-in for Sirenix.OdinInspector: the inspector attributes src uses. They only mark members;
// there is no inspector here.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public abstract class OdinAttribute : Attribute { }

	public class ButtonAttribute : OdinAttribute { }
	/// <summary>
	/// The arguments are dropped, so, unlike Odin's attributes, none of them can be read back (no
	/// condition, value, label or group name).
	/// </summary>
	public class ShowIfAttribute : OdinAttribute { public ShowIfAttribute(string condition) { } public ShowIfAttribute(string condition, object optionalValue) { } }
	public class FoldoutGroupAttribute : OdinAttribute { public FoldoutGroupAttribute(string groupName, float order = 0) { } }
	public class BoxGroupAttribute : OdinAttribute { public BoxGroupAttribute(string group, float order = 0) { } }
	public class LabelTextAttribute : OdinAttribute { public LabelTextAttribute(string text) { } }
	public class TitleAttribute : OdinAttribute { public TitleAttribute(string title) { } }
	public class OnValueChangedAttribute : OdinAttribute { public OnValueChangedAttribute(string methodName) { } }
	public class MinMaxSliderAttribute : OdinAttribute { public MinMaxSliderAttribute(float minValue, float maxValue, bool showFields = false) { } }
	public class DisableInEditorModeAttribute : OdinAttribute { }
	public class DisableInPlayModeAttribute : OdinAttribute { }
}
