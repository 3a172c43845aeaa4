/*
 * Hands out sprites by image id from a lazily created single instance. RequestImage returns a
 * sprite at once only on a cache hit; otherwise it records an ImageRequest holding the caller's
 * callback and returns null, and the sprite arrives later through that callback. Requests whose
 * PNG already exists under DataPath/images are read by the LoadImageAsync coroutine. The rest go
 * one at a time to SKBackendAPI.LoadImage, guarded by isLoading, and each finished download is
 * cached, written to disk as PNG and starts the next pending download. The cache and requests
 * lists are shared by all these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Unity.Threading;
using MiverelApplication.Utility;

namespace ObneTro.Miverel
{

    [Serializable]
    public class ImageCache
    {
        /// <summary>
        /// Lazy builds the instance on the first read of Instance, using its default thread-safe
        /// mode.
        /// </summary>
        private static readonly Lazy<ImageCache>
            lazy = new Lazy<ImageCache>(() => new ImageCache());

        public static ImageCache Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        private ImageCache()
        {
        }

        /// <summary>
        /// Searched linearly by id; new images are appended, so index 0 is the oldest entry and the
        /// one ImageLoadedCallback evicts.
        /// </summary>
        public List<MiverelImage> cache = new List<MiverelImage>();

        /// <summary>
        /// Holds at most one entry per id, because RequestImage adds further callers to the
        /// existing entry; an entry is removed when its load finishes or fails.
        /// </summary>
        private List<ImageRequest> requests = new List<ImageRequest>();

        // The most images the cache holds
        int maxCacheSize = 150;

        /// <summary>
        /// True while a backend download is in flight. ExecuteImageLoader sets it and
        /// ImageLoadedCallback clears it, so only one download runs at a time.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// The callback receives the caller's cluster code, the id and the sprite. A null return
        /// means the result comes through the callback, or that the request failed.
        /// </summary>
        public Sprite RequestImage(string clusterCode, int id, Action<string, int, Sprite> callback)
        {
            Logging.Log(this, $"Request image with id: {id}");
            try
            {
                // For id 42 this is DataPath/images/42.png.
                string path = Path.Combine(Path.Combine(MonoBehaviorSingleton<ApplicationUtility>.Instance.General.DataPath, "images"), $"{id}.png");

                MiverelImage localImage = cache.Find(c => c.id == id);
                if (localImage != null)
                {
                    return localImage.Sprite;
                }

                ImageRequest imageRequest = new ImageRequest();
                // A second request for an id already waiting only adds its callback, which keeps
                // its own cluster code, and returns null, so one load serves every caller.
                if (requests.Find(x => x.imageId == id) != null)
                {

                    Logging.Log("ImageCache: Image with id " + id + " already requested, just adding additional callback.");

                    requests.Find(x => x.imageId == id).callback.Add((code, imageId, sprite) => callback(clusterCode, imageId, sprite));
                    return null;
                }
                // The request is registered before any load starts so that LoadImageAsync and
                // ExecuteImageLoader can find it by id.
                imageRequest.callback.Add(callback);
                imageRequest.imageId = id;
                imageRequest.clusterCode = clusterCode;
                requests.Add(imageRequest);

                if (File.Exists(path))
                {
                    Logging.Log("ImageCache: Image with id: " + id + " found, loading it now into application.");
                    StartCourotineHelper.Instance.StartCoroutine(LoadImageAsync(id, clusterCode));
                }
                else
                {
                    Logging.Log("ImageCache: Image with id: " + id + " not found, loading it now.");
                    // If a download is already running this does nothing, and the request waits
                    // until ImageLoadedCallback calls ExecuteImageLoader again.
                    ExecuteImageLoader();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the caller gets null with no callback.
                Logging.LogError("ImageCache: RequestImage with " + id + " failed.");
                Logging.LogException(ex);
            }

            return null;
        }

        private void ExecuteImageLoader()
        {
            // Images on disk are LoadImageAsync's, so the first request of another image is taken.
            ImageRequest currentRequest = requests.Find(x => !File.Exists(Path.Combine(Path.Combine(MonoBehaviorSingleton<ApplicationUtility>.Instance.General.DataPath, "images"), $"{x.imageId}.png")));
            if (currentRequest == null || isLoading)
            {
                return;
            }
            isLoading = true;
            // The id is passed twice; ImageLoadedCallback uses the id it gets back to find the
            // matching request.
            SKBackendAPI.Instance.LoadImage(currentRequest.imageId, currentRequest.imageId, ImageLoadedCallback);
        }

        /// <summary>
        /// Runs when the backend answers. A non-OK status drops the request without calling any of
        /// its callbacks.
        /// </summary>
        private void ImageLoadedCallback(int id, HttpStatusCode code, string body, WebHeaderCollection header)
        {
            ImageRequest request = requests.Find(x => x.imageId == id);

            if (code == HttpStatusCode.OK)
            {
                Logging.Log(this, string.Format("Image loaded callback for image with id {0} succeded.", request.imageId));
                // The body is JSON; LoadSprite builds the sprite before the image is cached and
                // handed out.
                MiverelImage image = MiverelImage.FromJson(body);

                // Removes the oldest entry in insertion order before adding, so this path keeps
                // the cache at most maxCacheSize (150) entries.
                if (cache.Count >= maxCacheSize)
                {
                    cache.RemoveAt(0);
                }
                
                image.LoadSprite();
                cache.Add(image);

                // Writing the PNG lets a later request for an evicted id be served from disk by
                // LoadImageAsync instead of the backend.
                SaveImage(image.Sprite, image.id);

                if (request.callback != null)
                {
                    foreach (Action<string, int, Sprite> item in request.callback)
                    {
                        item(request.clusterCode, request.imageId, image.Sprite);
                    }
                }
            }
            else
            {
                Logging.LogWarning("ImageCache: Image loaded callback failed for image with id " + request.imageId + " with code: " + code);
            }
            // The request is removed and the flag cleared before ExecuteImageLoader runs, so the
            // next id without a file on disk can start.
            requests.Remove(request);
            isLoading = false;

            ExecuteImageLoader();
        }

        // Saves an image as PNG to hard drive
        private void SaveImage(Sprite sprite, int id)
        {
            try
            {
                string imagesPath = Path.Combine(MonoBehaviorSingleton<ApplicationUtility>.Instance.General.DataPath, "images");
                // Generate file name and path
                string path = Path.Combine(imagesPath, $"{id}.png");
                // Create direction structure if they don't exist yet
                if (!Directory.Exists(imagesPath))
                {
                    Directory.CreateDirectory(imagesPath);
                }
                // If file already exists, no need to encode and write it to hard disk
                if (File.Exists(path))
                {
                    return;
                }
                // Save as PNG (could also be JPG if you want)
                byte[] bytes = sprite.texture.EncodeToPNG();

                // Write PNG bytes to file
                File.WriteAllBytes(path, bytes);

                Logging.Log(this, $"Saved image with {id} successful to disk.");
            }
            catch (Exception ex)
            {
                Logging.LogError(this, $"Can't save image with {id} to disk, see details in the following exception.");
                Logging.LogException(ex);
            }
        }

        IEnumerator LoadImageAsync(int id, string clusterCode)
        {
            string path = Path.Combine(Path.Combine(MonoBehaviorSingleton<ApplicationUtility>.Instance.General.DataPath, "images"), $"{id}.png");
            if (!File.Exists(path))
            {
                yield break;
            }
            WWW www = new WWW($"file://{path}");
            
            yield return www;

            byte[] bytes = www.bytes;
            www.Dispose();

            Texture2D tex = new Texture2D(16, 16, TextureFormat.ARGB32, false);
            tex.LoadImage(bytes);

            Sprite sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0));
            MiverelImage image = new MiverelImage
            {
                id = id,
                Sprite = sprite
            };
            // Unlike ImageLoadedCallback, this path appends the image without an eviction step.
            cache.Add(image);

            var imageRequest = requests.Find(x => x.imageId == id);
            requests.Remove(imageRequest);
            // The null-conditional also covers the case where no request with this id is found.
            if (imageRequest?.callback == null)
            {
                yield break;
            }

            foreach (Action<string, int, Sprite> item in imageRequest.callback)
            {
                item(imageRequest.clusterCode, imageRequest.imageId, image.Sprite);
            }
        }
    }
}
