using UnityEngine;
using UnityEngine.UI;

/*
 * Slider component extension
 * - Set slider position to default (0) and max (1) depending on slider state
 */ 

public class SliderExtension : MonoBehaviour
{
    public Slider slider;
    public bool canBeDisabledOnClick = true;

    protected void Awake()
    {
        slider = GetComponent<Slider>();
    }

    public void OnClick()
    {
        // Only exactly 0 counts as off; any other value is switched to 0.
        if (this.slider.normalizedValue == 0f)
        {
            slider.normalizedValue = 1f;
        }
        else
        {
            // When this is false, a click can switch the slider on but never off.
            if (canBeDisabledOnClick)
            {
                slider.normalizedValue = 0f;
            }
        }
    }
}
