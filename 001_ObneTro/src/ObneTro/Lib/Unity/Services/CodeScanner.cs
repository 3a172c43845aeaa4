using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using ObneTro.Lib.Unity.Log;

namespace ObneTro.Lib.Unity.Services {
    /// <summary>
    /// Scann bardcode with zxing library
    /// </summary>
    public class CodeScanner : MonoBehaviour {
        /// <summary>
        /// Unity serializes only a concrete subclass of the generic UnityEvent, so this type lets
        /// the event be wired in the inspector.
        /// </summary>
        [System.Serializable]
        public class StringEvent : UnityEvent<string> { }
        /// <summary>
        /// Callback event for scan finished
        /// </summary>
        [SerializeField]
        public StringEvent onCodeScanFinished;
        public DeviceCameraController cameraController;

        /// <summary>
        /// Scanned value
        /// </summary>
        public string LastResult;

        private WebCamTexture camTexture;
        private Thread qrThread;

        /// <summary>
        /// Written on the main thread in Update and read by the decode thread; width and height
        /// must describe the same frame as camTex.
        /// </summary>
        private Color32[] camTex;
        private int width, height;
        private readonly object frameLock = new object();
        private bool isQuit;
        private bool scan;

        /// <summary>
        /// Set by the decode thread and read and cleared in Update, so the finished event is raised
        /// on the main thread.
        /// </summary>
        private string result;

        /// <summary>
        /// Stop thread when destroyed the object
        /// </summary>
        private void OnDestroy() {
            if(qrThread != null) {
                qrThread.Abort();
                StopScan();
            }
        }

        /// <summary>
        /// Stop the scan when the object get disabled
        /// </summary>
        private void OnDisable() {
            // StopScan is called by name through Invoke, so renaming the method would silently
            // break this.
            this.Invoke("StopScan", 0.5f);
        }

        /// <summary>
        /// Start the scan when object get enable (From background)
        /// </summary>
        private void OnEnable() {
            // StartScan runs half a second later through Invoke and is called by name as well.
            this.Invoke("StartScan", 0.5f);
        }

        /// <summary>
        /// Quit scan when application quit
        /// </summary>
        private void OnApplicationQuit() {
            isQuit = true;
        }

        /// <summary>
        /// Asyncron read the camera image and create a thread to scann on the new frame
        /// </summary>
        void Update() {
            if(cameraController != null) {
                camTexture = cameraController.GetCameraImage();
                if(camTexture != null && camTexture.isPlaying) {
                    lock(frameLock) {
                        camTex = camTexture.GetPixels32();
                        height = camTexture.height;
                        width = camTexture.width;
                    }
                }

                // Only one decode thread runs at a time; StopScan drops the reference, and the old
                // loop ends once scan is false or it is no longer the current thread.
                if(qrThread == null && scan) {
                    Logging.Log("CodeScanner: Start asyncron scan");
                    qrThread = new Thread(DecodeQR);
                    qrThread.Start();
                }

                // After a result is handled or its handler throws, scanning stops and must be
                // started again.
                if(result != null) {
                    try {
                        Logging.Log("CodeScanner: Send scan successful event with result:" + result);
                        if(onCodeScanFinished != null) {
                            onCodeScanFinished.Invoke(result);
                            result = null;
                        }
                    }
                    catch(System.Exception ex) {
                        Logging.LogException(ex);
                        result = null;
                    }

                    StopScan();
                }
            }
        }

        /// <summary>
        /// Play the camera and start scan
        /// </summary>
        public void StartScan() {
            if(camTexture) {
                camTexture.Play();
            }
            scan = true;
        }

        /// <summary>
        /// Stop the camera and stopp the scan
        /// </summary>
        public void StopScan() {
            scan = false;
            if (camTexture) {
                camTexture.Stop();
            }
            if(qrThread != null) {
                qrThread = null;
            }
        }

        /// <summary>
        /// Sscan bardcode with zxing library
        /// </summary>
        void DecodeQR() {
            Logging.Log("CodeScanner: Start asyncron decode with scanning " + result);
            var barcodeReader = new ZXing.BarcodeReader { AutoRotate = true };
            barcodeReader.Options.TryHarder = true;
            // decode the current frame
            while (true) {
                // Checked once per pass, so a stop takes effect after the current decode and
                // sleep; a decode that ends after a stop delivers nothing.
                if(isQuit || !scan || qrThread != Thread.CurrentThread) {
                    break;
                }

                try {
                    Color32[] frame;
                    int frameWidth, frameHeight;
                    lock(frameLock) {
                        (frame, frameWidth, frameHeight) = (camTex, width, height);
                    }
                    var codeResult = barcodeReader.Decode(frame, frameWidth, frameHeight);
                    if(codeResult != null) {
                        // The texts "000" and "0000" are discarded and scanning continues.
                        if(codeResult.Text == "000" || codeResult.Text == "0000") {
                            codeResult = null;
                        }
                        else if(qrThread == Thread.CurrentThread) {
                            result = codeResult.Text;
                        }
                    }
                }
                catch {

                }
                // Waits 200 ms between decodes, so there are at most about five attempts per
                // second.
                Thread.Sleep(200);
            }
        }
    }
}
