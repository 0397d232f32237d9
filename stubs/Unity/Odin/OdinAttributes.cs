// Stand-in for Sirenix.OdinInspector: the inspector attributes src uses. They only mark members;
// there is no inspector here.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public abstract class OdinAttribute : Attribute { }

	public class ButtonAttribute : OdinAttribute { public ButtonAttribute() { } public ButtonAttribute(string name) { } }
	public class ShowIfAttribute : OdinAttribute { public ShowIfAttribute(string condition, bool animate = true) { } public ShowIfAttribute(string condition, object optionalValue, bool animate = true) { } }
	public class FoldoutGroupAttribute : OdinAttribute { public FoldoutGroupAttribute(string groupName, float order = 0) { } }
	public class BoxGroupAttribute : OdinAttribute { public BoxGroupAttribute(string group = "_DefaultBoxGroup", bool showLabel = true, bool centerLabel = false, float order = 0) { } }
	public class LabelTextAttribute : OdinAttribute { public LabelTextAttribute(string text) { } }
	public class TitleAttribute : OdinAttribute { public TitleAttribute(string title, string subtitle = null, bool bold = true, bool horizontalLine = true) { } }
	public class OnValueChangedAttribute : OdinAttribute { public OnValueChangedAttribute(string methodName, bool includeChildren = false) { } }
	public class MinMaxSliderAttribute : OdinAttribute { public MinMaxSliderAttribute(float minValue, float maxValue, bool showFields = false) { } }
	public class DisableInEditorModeAttribute : OdinAttribute { }
	public class DisableInPlayModeAttribute : OdinAttribute { }
}
