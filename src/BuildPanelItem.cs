/*
 * Wraps one variant button of BuildPanel. IsActive simply reads and writes whether the highlight
 * image is enabled, with no separate flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BuildPanelItem : MonoBehaviour
{
	public bool IsActive
	{
		get
		{
			return this.view.imageActive.enabled;
		}
		set
		{
			this.view.imageActive.enabled = value;
		}
	}

	public BuildPanelItem.View view;

	[Serializable]
	public class View
	{
		public Image image;

		public Image imageActive;

		public Button button;
	}
}
