using UnityEngine;

/// <summary>
/// The overlay over the game: a pause button and the shop buttons, which the tutorial challenge hides.
/// </summary>
public class PurchaseOverlay : MonoBehaviour
{
    public GameObject PauseButton;
    public GameObject ShopButtons;

    public void SetTutorial(bool enabled)
    {
        ShopButtons.SetActive(enabled);
    }

    public void SetPauseButton(bool enabled)
    {
        PauseButton.SetActive(enabled);
    }
}
