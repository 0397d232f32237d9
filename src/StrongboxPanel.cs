/*
 * Opens the strongbox popup through StrongboxManager when the panel's button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class StrongboxPanel : BasePanel {

  [SerializeField] private Button m_Button;

  private void Start() {
    m_Button.onClick.AddListener(OnClick);
  }

  private void OnClick() {
    App.StrongboxManager.ShowStrongboxPopup();
  }
}
