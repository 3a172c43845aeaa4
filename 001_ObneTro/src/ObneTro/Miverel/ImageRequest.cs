/*
 * Pairs an image id and cluster code with a list of callbacks, which starts empty.
 */
using System.Collections.Generic;

namespace ObneTro.Miverel
{
    public class ImageRequest
    {
        public int imageId;
        public string clusterCode;
        public List<System.Action<string, int, UnityEngine.Sprite>> callback = new List<System.Action<string, int, UnityEngine.Sprite>>();
    }
}
