using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Full-screen fades to and from black and a short white flash, on an overlay canvas this
/// component builds for itself (GameInitializer adds it to a bare object). Fades run on unscaled
/// time, so they finish even while Time.timeScale is 0. Only one instance survives; it outlives
/// scene loads.
/// </summary>
public class FadeController : MonoBehaviour
{
    public static FadeController Instance { get; private set; }

    [Header("Fade Settings")]
    [Tooltip("Seconds for a full fade to black or to clear")]
    public float fadeDuration = 0.5f;
    [Tooltip("Alpha the white flash starts from")]
    [Range(0f, 1f)]
    public float flashAlpha = 0.8f;
    [Tooltip("Sorting order of the overlay canvas")]
    public int sortingOrder = 9000;

    private Image fadeImage;
    private Image flashImage;
    private Coroutine fadeCoroutine;
    private Coroutine flashCoroutine;
    /// <summary>
    /// Callback of the fade that is running, so a fade cut short by a new one still reports back.
    /// </summary>
    private System.Action pendingFadeCallback;
    private System.Action pendingFlashCallback;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // DontDestroyOnLoad only works on root objects.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);

        BuildOverlay();
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Canvas child with the black fade image and the white flash image above it, both full-screen,
    /// transparent and ignoring raycasts.
    /// </summary>
    private void BuildOverlay()
    {
        GameObject canvasGO = new GameObject("FadeCanvas");
        canvasGO.transform.SetParent(transform, false);
        Canvas canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;

        fadeImage = CreateFullScreenImage(canvasGO.transform, "FadeImage", Color.black);
        flashImage = CreateFullScreenImage(canvasGO.transform, "FlashImage", Color.white);
    }

    private Image CreateFullScreenImage(Transform parent, string name, Color color)
    {
        GameObject imageGO = new GameObject(name);
        imageGO.transform.SetParent(parent, false);
        Image image = imageGO.AddComponent<Image>();
        image.color = new Color(color.r, color.g, color.b, 0f);
        image.raycastTarget = false;

        RectTransform rect = image.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        return image;
    }

    /// <summary>
    /// Covers the screen at once, cancelling any running fade.
    /// </summary>
    public void SetBlack()
    {
        StopFade();
        SetAlpha(fadeImage, 1f);
    }

    public void FadeToBlack(System.Action onComplete)
    {
        StartFade(1f, onComplete);
    }

    public void FadeToClear(System.Action onComplete)
    {
        StartFade(0f, onComplete);
    }

    /// <summary>
    /// Shows the white image at flashAlpha and fades it to nothing over duration, independent of
    /// the black fade; onComplete (may be null) runs when it is gone.
    /// </summary>
    public void QuickWhiteFlash(float duration, System.Action onComplete)
    {
        if (flashCoroutine != null)
        {
            StopCoroutine(flashCoroutine);
            InvokeAndClear(ref pendingFlashCallback);
        }
        pendingFlashCallback = onComplete;
        flashCoroutine = StartCoroutine(FlashRoutine(duration));
    }

    /// <summary>
    /// A new fade starts from the current alpha, and the length is scaled by the distance left,
    /// so fading to a state already reached completes at once. A fade it replaces calls its own
    /// callback first, so nothing waits on it forever.
    /// </summary>
    private void StartFade(float targetAlpha, System.Action onComplete)
    {
        StopFade();
        pendingFadeCallback = onComplete;
        fadeCoroutine = StartCoroutine(FadeRoutine(targetAlpha));
    }

    private void StopFade()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
        }
        InvokeAndClear(ref pendingFadeCallback);
    }

    private IEnumerator FadeRoutine(float targetAlpha)
    {
        float startAlpha = fadeImage.color.a;
        float length = fadeDuration * Mathf.Abs(targetAlpha - startAlpha);
        float elapsed = 0f;
        while (elapsed < length)
        {
            elapsed += Time.unscaledDeltaTime;
            SetAlpha(fadeImage, Mathf.Lerp(startAlpha, targetAlpha, elapsed / length));
            yield return null;
        }
        SetAlpha(fadeImage, targetAlpha);

        fadeCoroutine = null;
        InvokeAndClear(ref pendingFadeCallback);
    }

    private IEnumerator FlashRoutine(float duration)
    {
        float elapsed = 0f;
        SetAlpha(flashImage, flashAlpha);
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            SetAlpha(flashImage, Mathf.Lerp(flashAlpha, 0f, elapsed / duration));
            yield return null;
        }
        SetAlpha(flashImage, 0f);

        flashCoroutine = null;
        InvokeAndClear(ref pendingFlashCallback);
    }

    private static void SetAlpha(Image image, float alpha)
    {
        Color c = image.color;
        image.color = new Color(c.r, c.g, c.b, Mathf.Clamp01(alpha));
    }

    /// <summary>
    /// Clears the stored callback before calling it, so a callback that starts a new fade is not
    /// called twice.
    /// </summary>
    private static void InvokeAndClear(ref System.Action callback)
    {
        System.Action toCall = callback;
        callback = null;
        toCall?.Invoke();
    }
}
