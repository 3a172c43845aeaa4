using UnityEngine;

/// <summary>
/// The marker line beside the emoji: one marker per mood, only the chosen mood's marker shows.
/// </summary>
public class EmojiMarker : MonoBehaviour
{
    /// <summary>
    /// Indexed by mood, in the order of the emoji's sprites.
    /// </summary>
    public GameObject[] markers = new GameObject[6];

    public void MarkEmoji(int mood)
    {
        for (int i = 0; i < markers.Length; i++)
        {
            markers[i].SetActive(i == mood);
        }
    }
}
