/*
 * Shows one result as a scaled, labelled emoji, hidden at zero, with a marker that can be toggled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObneTro.Miverel {
  public class ResultEmoji : MonoBehaviour {

    public Image marker;
    public float min = 0.25f;
    public float max = 1f;
    private float scale;

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }

    public void SetValue(float value) {
      // The value maps linearly from min to max: with the default 0.25 and 1, a value of 0.5 gives
      // a scale of 0.625.
      scale = min + (max - min) * value;
      transform.localScale = new Vector3(scale, scale,scale);
      if (value == 0f) {
        gameObject.SetActive(false);
      } else {
        gameObject.SetActive(true);
      }
      // The value is shown as a percentage with two decimals, so 0.5 becomes "50.00%".
      transform.Find("Text").GetComponent<Text>().text = (value*100f).ToString("0.00") + "%";
    }

    public void setMarker(bool show) {
      marker.gameObject.SetActive(show);
    }
  }
}
