using UnityEngine;
using TMPro;
using System.Collections;

/// <summary>
/// Short on-screen messages such as "Checkpoint saved" (Checkpoint calls ShowNotification). Uses
/// notificationText if one is assigned; otherwise builds its own overlay canvas with a centred
/// text near the top of the screen. The text fades in, stays, fades out and is then switched off.
/// A scene holds one; it does not outlive scene loads.
/// </summary>
public class NotificationUI : MonoBehaviour
{
    public static NotificationUI Instance { get; private set; }

    [Header("References")]
    [Tooltip("Text to show messages in; built at start if empty")]
    public TextMeshProUGUI notificationText;

    [Header("Timing")]
    public float fadeInDuration = 0.25f;
    [Tooltip("Seconds the message stays fully visible")]
    public float displayDuration = 2f;
    public float fadeOutDuration = 0.5f;

    [Header("Built Text")]
    public float fontSize = 36f;
    public Color textColor = Color.white;

    private Coroutine showCoroutine;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        if (notificationText == null)
        {
            BuildOverlay();
        }
        notificationText.enabled = false;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// A new message replaces the one showing and restarts the timing.
    /// </summary>
    public void ShowNotification(string message)
    {
        if (showCoroutine != null)
        {
            StopCoroutine(showCoroutine);
        }
        showCoroutine = StartCoroutine(ShowRoutine(message));
    }

    private IEnumerator ShowRoutine(string message)
    {
        notificationText.text = message;
        notificationText.enabled = true;
        Color baseColor = notificationText.color;

        // Unscaled, so messages still clear during slow motion.
        float elapsed = 0f;
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            SetAlpha(baseColor, elapsed / fadeInDuration);
            yield return null;
        }
        SetAlpha(baseColor, 1f);

        yield return new WaitForSecondsRealtime(displayDuration);

        elapsed = 0f;
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            SetAlpha(baseColor, 1f - elapsed / fadeOutDuration);
            yield return null;
        }
        SetAlpha(baseColor, 0f);

        notificationText.enabled = false;
        showCoroutine = null;
    }

    private void SetAlpha(Color baseColor, float alpha)
    {
        notificationText.color = new Color(baseColor.r, baseColor.g, baseColor.b, Mathf.Clamp01(alpha));
    }

    private void BuildOverlay()
    {
        GameObject canvasGO = new GameObject("NotificationCanvas");
        canvasGO.transform.SetParent(transform, false);
        Canvas canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 500;

        GameObject textGO = new GameObject("NotificationText");
        textGO.transform.SetParent(canvasGO.transform, false);
        notificationText = textGO.AddComponent<TextMeshProUGUI>();
        notificationText.fontSize = fontSize;
        notificationText.color = textColor;
        notificationText.alignment = TextAlignmentOptions.Center;
        notificationText.raycastTarget = false;

        RectTransform rect = notificationText.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.8f);
        rect.anchorMax = new Vector2(0.5f, 0.8f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = new Vector2(1200, 100);
        rect.anchoredPosition = Vector2.zero;
    }
}
