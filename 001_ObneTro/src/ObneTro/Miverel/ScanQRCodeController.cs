/*
 * Passes a scanned string to the scene's callback if one is set, otherwise to
 * ApplicationController, and then closes the scene.
 */
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;

namespace ObneTro.Miverel {

  public class ScanQRCodeController : SceneController {

    public void CodeScanned(string code) {
      Logging.Log(this, $"Scanned the following string: {code}");
      if (callback != null) {
        callback(code);
      } else {
        MonoBehaviorSingleton<ApplicationController>.Instance.CodeScanned(code);
      }
      Close();
    }
  }
}
