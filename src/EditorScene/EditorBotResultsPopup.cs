/*
 * Holds references to the text fields that show a bot run's win and loss counts, with an Init
 * entry that takes the run id.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EditorScene
{
	public class EditorBotResultsPopup : MonoBehaviour
	{
		[SerializeField] View view;

		public void Init(string runId)
		{
		}

		[Serializable]
		public class View
		{
			public TMP_Text winsAmount;
			public TMP_Text lossesAmount;
		}
	}
}
