using UnityEngine;
using UnityEngine.UI;

// how many of the session's pages have been reached.
public class ProgressBarController : MonoBehaviour
{
    public Slider slider;

    public void Init(int numPages)
    {
        slider.maxValue = numPages;
    }

    public void UpdateProgress(int page)
    {
        slider.value = page + 1;
    }
}
