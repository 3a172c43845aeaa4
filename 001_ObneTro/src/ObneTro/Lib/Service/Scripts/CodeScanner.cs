using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using ZXing;

namespace ObneTro.Lib.Service.Scripts
{
    /// <summary>
    /// This class can be used to scan for barcodes and qr-codes with the device camera.
    /// You need to download zxing.unity.dll from https://github.com/Unity-Barcode-Reader-UPM/vitorpamplona-zxing.unity
    /// </summary>
    public class CodeScanner : MonoBehaviour
    {
        /// <summary>
        /// This string event will be raised, when a code was successfuly scanned and decoded.
        /// The event provides the decoded string.
        /// </summary>
        [SerializeField]
        public StringEvent onCodeScanFinished;

        /// <summary>
        /// While this is null, Update does nothing: no frame is copied, no decode thread is started
        /// and no result is delivered.
        /// </summary>
        public DeviceCameraController cameraController;

        public string LastResult;

        /// <summary>
        /// Helper values which should not be changed.
        /// </summary>
        private WebCamTexture camTexture;
        /// <summary>
        /// Update starts a decode thread only while this is null and scanning is on. StopScan
        /// clears it and sets scan to false, so the old loop exits, also when scanning starts
        /// again before it looks, and the next StartScan gets a fresh thread.
        /// </summary>
        private Thread qrThread;

        /// <summary>
        /// Written each frame by Update on the main thread and read by the decode thread, which
        /// works on whatever frame was copied last.
        /// </summary>
        private Color32[] camTex;
        private int width, height;
        private readonly object frameLock = new object();

        /// <summary>
        /// Set on application quit; it ends the decode loop even while scanning is still switched
        /// on.
        /// </summary>
        private bool isQuit;
        private bool scan;

        /// <summary>
        /// Set by the decode thread and read and cleared by Update on the main thread; null means
        /// no new result.
        /// </summary>
        private string result;

        private void OnDestroy()
        {
            if (qrThread != null)
            {
                qrThread.Abort();
            }
        }

        /// <summary>
        /// Stop the scanning if this component becomes inactive.
        /// </summary>
        private void OnDisable()
        {
            // StopScan and StartScan are called by name through Invoke, so renaming either method
            // breaks these calls without a compile error.
            Invoke("StopScan", 0.5f);//Need invoke, because of camera controller.
        }

        /// <summary>
        /// Start the scanning if this component becomes active
        /// </summary>
        private void OnEnable()
        {
            Invoke("StartScan", 0.5f);//Need invoke, because of camera controller.
        }

        /// <summary>
        /// Close the scanner if the application quits.
        /// </summary>
        private void OnApplicationQuit()
        {
            isQuit = true;
        }

        private void Update()
        {
            //If we have a camera controller
            if (cameraController != null)
            {
                //Get the camera image from it and update gernerate the colors.
                camTexture = cameraController.GetCameraImage();

                //So, if there is a camera texture running...
                if (camTexture != null && camTexture.isPlaying)
                {
                    //...get the camera pixel images...
                    // Pixels are copied only while the texture is playing; otherwise the decoder
                    // keeps working on the last copied frame. The lock keeps frame and size together.
                    lock (frameLock)
                    {
                        camTex = camTexture.GetPixels32();
                        height = camTexture.height;
                        width = camTexture.width;
                    }
                }

                //Start the decode thread, if there isn't already one running
                if (qrThread == null && scan)
                {
                    Debug.Log("CodeScanner: Start asyncron scan");
                    qrThread = new Thread(DecodeQR);
                    qrThread.Start();
                }

                //If we recieved a result, we can check if the codescanning is finished.
                if (result != null)
                {
                    // A throwing listener must not leave the result set, or the same code would be
                    // delivered again on the next frame.
                    try
                    {
                        Debug.Log("CodeScanner: Send scan successful event with result:" + result);
                        if (onCodeScanFinished != null)
                        {
                            onCodeScanFinished.Invoke(result);
                            result = null;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Debug.Log(ex);
                        result = null;
                    }

                    // Scanning stops after the first delivered code; StartScan has to be called
                    // again for the next one.
                    StopScan();
                }
            }
        }

        /// <summary>
        /// Call this method to start the code scanning.
        /// The camera should also powered on.
        /// </summary>
        public void StartScan()
        {
            // camTexture is only known once Update has fetched it from the camera controller;
            // before that, this only sets the flag.
            if (camTexture)
            {
                camTexture.Play();
            }
            scan = true;
        }

        /// <summary>
        /// Call this method to stop the code scanning.
        /// The camera should also poweron off.
        /// </summary>
        public void StopScan()
        {
            //Stop scanning
            scan = false;

            //Stop camera
            if (camTexture)
            {
                camTexture.Stop();
            }

            //Terminate the thread
            if (qrThread != null)
            {
                qrThread = null;
            }
        }

        /// <summary>
        /// Decode a scanned code. This is running al an asyncron thread.
        /// </summary>
        private void DecodeQR()
        {
            //Create a barcode reader
            Debug.Log("CodeScanner: Start asyncron decode with scanning " + result);
            BarcodeReader barcodeReader = new BarcodeReader
            {
                //For further informations, please take a look in the zxing source code on github
                AutoRotate = true
            };
            // TryHarder spends more time per frame to find codes more reliably, and AutoRotate
            // also tries rotated images.
            barcodeReader.Options.TryHarder = true;

            //As long as the scanning state is set to scan...
            while (true)
            {
                //...and the application don't quit...
                if (isQuit || !scan || qrThread != Thread.CurrentThread)
                {
                    break;
                }

                //...decode the image.
                try
                {
                    Color32[] frame;
                    int frameWidth, frameHeight;
                    lock (frameLock)
                    {
                        (frame, frameWidth, frameHeight) = (camTex, width, height);
                    }
                    Result codeResult = barcodeReader.Decode(frame, frameWidth, frameHeight);
                    if (codeResult != null)
                    {
                        // The texts "000" and "0000" are never reported; the loop keeps scanning.
                        if (codeResult.Text == "000" || codeResult.Text == "0000")
                        {
                            codeResult = null;
                        }
                        else if (qrThread == Thread.CurrentThread)
                        {
                            result = codeResult.Text;
                        }
                    }
                }
                catch (System.Exception ex) { Debug.Log(ex); }

                // Sleep a little bit and set the signal to get the next frame, 200ms
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// This is a zxing.unity string event, which provides a string as answer for a scanned code.
        /// </summary>
        [System.Serializable]
        public class StringEvent : UnityEvent<string>
        { }
    }
}
