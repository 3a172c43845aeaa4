using UnityEngine;

/// <summary>
/// Owns the device camera's picture and keeps it playing while this component is enabled.
/// </summary>
public class DeviceCameraController : MonoBehaviour
{
    private WebCamTexture cameraImage;

    public WebCamTexture GetCameraImage()
    {
        return cameraImage;
    }

    private void OnEnable()
    {
        if (cameraImage == null)
        {
            cameraImage = new WebCamTexture();
        }
        cameraImage.Play();
    }

    private void OnDisable()
    {
        cameraImage.Stop();
    }
}
