/*
 * Drives the map's start button, which shows Progress + 1 and is interactable only when level 0
 * exists. A click opens the start popup when any lives or unlimited lives remain, and the life
 * popup otherwise. The button pulses while the cheapest started quest costs more cheese than the
 * user holds.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Linq;
using DG.Tweening;

public class StartPanel : BasePanel {
  public GameObject Caterpiller;

  private Tween flashingScale;

  protected override IEnumerator Show() {
    UpdateView();
    yield return base.Show();
  }

  void Start() {
    App.User.GetItem("Cheese").OnChange += SetFlashing;
  }

  void Update() {
    ValidateDirty();
  }

  public void UpdateView() {
    Caterpiller.SetActive(App.CaterpillerManager.IsActive);

    var level = App.User.GetLevelOrNull(0);
    GetComponent<Button>().interactable = level != null;
    if (!GetComponent<Button>().interactable) {
      // The text turns dark grey when the button is disabled; no line here restores the colour.
      GetComponentInChildren<TextMeshProUGUI>().color = new Color(0.15f, 0.15f, 0.15f, 1);
    }

    GetComponentInChildren<TextMeshProUGUI>().text = (App.User.Progress + 1)+ "";
  }

  public void OnClick() {
    // Clicks are ignored while the build panel is active.
    if (App.UI.Get<BuildPanel>().gameObject.activeInHierarchy) {
      return;
    }

    if (App.User.NumLifes > 0 || App.User.NumLifesUnlim > 0) {
      App.UI.Get<StartPopup>().Open(StartPopup.SourceEnum.Map);
    }
    else {
      App.UI.Get<LifePopup>().Open(LifePopup.SourceEnum.PlayPanel);
    }
  }

  bool dirty = false;
  /// <summary>
  /// A cheese change only marks the panel dirty; Update does the work once, even after several
  /// changes in one frame.
  /// </summary>
  void SetFlashing() {
    dirty = true;
  }

  void ValidateDirty() {
    if (dirty) {
      dirty = false;

      if (flashingScale != null) {
        flashingScale.Kill();
        flashingScale = null;
      }

      // Only the cheapest started quest counts; with none, the button stays at normal scale.
      var quest = App.User.Quests
        .Where(x => x.State == UserQuest.QuestState.Started)
        .OrderBy(x => x.Cost).FirstOrDefault();

      if (quest != null && quest.Cost > App.User.NumCheese) {
        transform.localScale = Vector3.one;
        // The tween loops forever between scale 1 and 1.05, a quarter second each way, until the
        // next recompute kills it.
        flashingScale = transform.DOScale(Vector3.one * 1.05f, 0.25f).SetLoops(-1, LoopType.Yoyo);
      } else
        transform.localScale = Vector3.one;
    }
  }

}
