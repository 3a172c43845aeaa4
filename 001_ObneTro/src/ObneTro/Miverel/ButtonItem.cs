/*
 * Puts a text label on a scrollable-list button and, when an action is given, adds it as a click
 * listener.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using ObneTro.Lib.Unity.UI.ScrollableList;
using ObneTro.Lib.Unity.UI.Text;

namespace ObneTro.Miverel {
  public class ButtonItem : ScrollableListItem {
    public Button btn;
    public MultilanguageText btnText;

    public void SetContent(string text, UnityAction action = null) {
      btnText.text = text;
      if(action != null) {
        // Each call with an action adds one more listener; earlier listeners stay attached.
        btn.onClick.AddListener(action);
      }
    }
  }
}
