/*
 * Fills a scrollable-list row with one theme: its name, vote line, news badge and circle image. A
 * row is filled by SetContent, or refreshed by UpdateItem, which also rewrites the vote texts for
 * the current language. The image is requested from ImageCache in Start, and again only when a
 * refresh brings a different image id. The result comes back either at once or through
 * ImageLoadedCallback. A press invokes OnButtonPressed with the row's identifier, which is the
 * theme code.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using ObneTro.Lib.Unity.Components.Multilanguage;
using ObneTro.Lib.Unity.UI.ScrollableList;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Utility;
using ObneTro.Miverel.Application.State;

namespace ObneTro.Miverel {
  public class ClusterItem : ScrollableListItem {
    public int imageId = -1;

    [SerializeField]
    public StringEvent OnButtonPressed;

    public Text headerText;

    public Text votesText;

    public Image imageObj;

    public Text voteBtnText;

    public Text numberOfNews;

    public Image newsIcon;

    [Serializable]
    public class StringEvent : UnityEngine.Events.UnityEvent<string> { }

    private Theme theme;

    public void SetContent(Theme theme, string votesText, bool isRemovable) {
      // A null theme only sets identifier to "0"; texts, image id and the theme field keep their
      // previous values.
      if (theme == null) {
        identifier = "0";
        return;
      }
      this.theme = theme;
      identifier = theme.code;
      headerText.text = theme.name;
      this.votesText.text = votesText;
      imageId = theme.circleImageId;
      this.isRemovable = isRemovable;
      SetNews(theme.numberOfNews);
    }

    public void LoadImage() {
      // The row's theme code is passed along so a late result can be checked against the row in
      // ImageLoadedCallback; a sprite the cache already holds is applied at once.
      var image = ImageCache.Instance.RequestImage(identifier, imageId, ImageLoadedCallback);
      if (image != null) {
        SetImage(image);
      }
    }

    private void Start() {
      LoadImage();
    }

    public void Pressed() {
      if (OnButtonPressed != null) {
        OnButtonPressed.Invoke(identifier);
      }
    }

    public void UpdateItem(Theme item) {
      theme = item;
      identifier = item.code;
      headerText.text = item.name;
      var text = "";
      if (item.lastVote > 0) {
        text = MultilanguageManager.Instance.GetTextForKey("ML_THEMES_LAST");
        // The timestamp is turned into local time and formatted with German month names.
        votesText.text =  text + "\n" + Util.FromUnixTime(item.lastVote).ToLocalTime().ToString("dd.MMMM yyyy HH:mm", new CultureInfo("de-DE"));
        voteBtnText.text = MultilanguageManager.Instance.GetTextForKey("ML_THEMES_VOTE_AGAIN");
      } else {
        votesText.text = text;
        voteBtnText.text = MultilanguageManager.Instance.GetTextForKey("ML_THEMES_VOTE");
      }

      // The comparison happens before imageId is overwritten, so an unchanged image id causes no
      // new request.
      var imageChanged = imageId != item.circleImageId;
      imageId = item.circleImageId;
      if (imageChanged) {
        LoadImage();
      }

      isRemovable = true;
      SetNews(item.numberOfNews);
    }

    void SetImage(Sprite image) {
      if(imageObj != null) {
        imageObj.sprite = image;
      }
    }

    void ImageLoadedCallback(string clusterCode, int id, Sprite image) {
      // A result for another code is dropped, which covers a row that was given a different theme
      // before its image arrived.
      if (imageObj == null || identifier != clusterCode) {
        return;
      }
      SetImage(image);
    }

    private void SetNews(int news) {
      // The badge shows only when there are news items, the theme has a news URL, and news are
      // enabled in the settings.
      newsIcon.gameObject.SetActive(news > 0 && ShowNews());
      // Counts are capped for display: 150 shows "99+", 7 shows "7", and 0 or below clears the
      // text.
      if(news > 99) {
        numberOfNews.text = "99+";
      } else if(news > 0) {
        numberOfNews.text = news.ToString();
      } else {
        numberOfNews.text = "";
      }
    }

    bool ShowNews() {
      // This reads the theme field, so SetNews must run after theme is assigned, as both callers
      // do.
      return !string.IsNullOrEmpty(theme.dorsUrl) && MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.News;
    }
  }
}
