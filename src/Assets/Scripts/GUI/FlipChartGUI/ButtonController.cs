using UnityEngine;
using UnityEngine.UI;

// the buttons of a FlipChart round. Get started is governed by the round transition.
public class ButtonController : MonoBehaviour
{
    public Button beginButton;
    public Button getStartedButton;
    public Button submitButton;

    public void DisableAllButtons()
    {
        beginButton.interactable = false;
        submitButton.interactable = false;
    }

    public void EnableControlButtons()
    {
        submitButton.interactable = true;
    }
}
