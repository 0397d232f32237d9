/*
 * Starts a bot run for one level from the popup's inputs. Init wires the run button so that each
 * click builds a BotManager.Config with bot play on and the given level as its only entry. The run
 * count and time multiplier are parsed from the text fields at click time, and int.Parse and
 * float.Parse throw on non-numeric text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EditorScene
{
	public class EditorBotPopup : MonoBehaviour
	{
		[SerializeField] View view;

		public void Init(LevelInfo level, Action<BotManager.Config> launchBot)
		{
			view.runBtn.onClick.AddListener(() => launchBot.Invoke(new BotManager.Config() {
				botConfig = new BoardBot.Config() { runBot = true },
				levels = new System.Collections.Generic.List<BotManager.LevelConfig> { new BotManager.LevelConfig { level = level } },
				seedRunAmount = int.Parse(view.runAmountInput.text),
				timeMultiplier = float.Parse(view.timeMultiplierInput.text)
			}));
		}

		[Serializable]
		public class View
		{
			public TMP_InputField runAmountInput;
			public Button runBtn;
			public Toggle waitChangesBtn;
			public TMP_InputField timeMultiplierInput;
		}
	}
}
