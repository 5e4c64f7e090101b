/*
 * Shows or hides its direct child PauseButton, which must exist.
 */
using UnityEngine;

public class PurchaseOverlay : MonoBehaviour
{
    public void SetPauseButton(bool visible)
    {
        transform.Find("PauseButton").gameObject.SetActive(visible);
    }
}
