/*
 * Sets a list label's text and lexicon key, and changes font size and color only when values are
 * given.
 */
using UnityEngine;
using ObneTro.Lib.Unity.UI.ScrollableList;
using ObneTro.Lib.Unity.UI.Text;

namespace ObneTro.Miverel {
  public class LabelItem : ScrollableListItem {
    public MultilanguageText labelText;

    /// <summary>
    /// A null color or font size keeps the label's current value; alignment and lexiconKey are
    /// always overwritten, by default with MiddleCenter and an empty key.
    /// </summary>
    public void SetContent(string text, string lexKey = "", Color? color = null, int? fontSize = null, TextAnchor textAnchor = TextAnchor.MiddleCenter) {
      labelText.text = text;
      if (fontSize != null) {
        labelText.fontSize = (int)fontSize;
      }
      if (color != null) {
        labelText.color = (Color)color;
      }
      labelText.alignment = textAnchor;
      labelText.lexiconKey = lexKey;
    }
  }
}
