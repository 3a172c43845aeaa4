/*
 * Observer callback that receives a deep link as a plain string.
 */
namespace ObneTro.Lib.Unity.DeepLinking
{

    public interface IDeepLinkingObserver
    {
        void DeeplinkReceived(string link);
    }

}
