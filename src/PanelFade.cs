/*
 * Fades a UI panel in and out through a CanvasGroup, adding one in Awake if none is present. Open
 * activates the panel at zero alpha, and Update eases alpha toward 1; Close makes Update ease it
 * toward 0 and deactivate the object once it is nearly invisible. Raycasts are off during both
 * fades, so the panel only takes clicks once it is fully shown.
 */
using UnityEngine;

public class PanelFade : MonoBehaviour
{
    public float fadeSpeed = 10f;
    private CanvasGroup canvasGroup;
    private float targetAlpha;
    private bool isFadingOut;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    void Update()
    {
        if (canvasGroup == null)
        {
            return;
        }

        if (!isFadingOut && canvasGroup.alpha < targetAlpha)
        {
            // Each frame covers fadeSpeed times deltaTime of the remaining gap, about 17% at a
            // speed of 10 and 60 frames per second. That gap never closes on its own, so the snap
            // below is needed to reach the target.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, targetAlpha, Time.deltaTime * fadeSpeed);
            if (Mathf.Abs(canvasGroup.alpha - targetAlpha) < 0.01f)
            {
                canvasGroup.alpha = targetAlpha;
                canvasGroup.blocksRaycasts = true;
            }
        }

        if (isFadingOut && canvasGroup.alpha > 0f)
        {
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0f, Time.deltaTime * fadeSpeed);
            if (canvasGroup.alpha < 0.01f)
            {
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
                isFadingOut = false;
                // Once the object is inactive its Update stops running, so the fade-out ends here
                // until Open reactivates it.
                gameObject.SetActive(false);  // Deactivate when fully faded out
            }
        }
    }

    public void Open()
    {
        if (canvasGroup == null)
        {
            gameObject.SetActive(true);
            return;
        }

        // Resetting isFadingOut lets Open interrupt a fade-out, and the fade-in always restarts
        // from 0.
        isFadingOut = false;
        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;
        targetAlpha = 1f;
        gameObject.SetActive(true);
    }

    public void Close()
    {
        if (canvasGroup == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // Start fade out, will deactivate after reaching 0 in Update
        isFadingOut = true;
        canvasGroup.blocksRaycasts = false;
    }
}
