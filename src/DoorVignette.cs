using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen-edge darkening that grows as the player nears a door. HKDoorTrigger calls
/// SetVignetteFromTrigger or ClearVignette every frame; each call only sets a target strength, and
/// Update eases the overlay toward it, so repeated calls are cheap and change nothing. Builds its
/// own overlay canvas (GameInitializer adds it to a bare object). Only one instance survives; it
/// outlives scene loads.
/// </summary>
public class DoorVignette : MonoBehaviour
{
    public static DoorVignette Instance { get; private set; }

    [Header("Vignette Settings")]
    [Range(0f, 1f)]
    [Tooltip("Strength when the player stands on the door")]
    public float maxStrength = 0.8f;
    [Tooltip("Strength change per second while easing toward the target")]
    public float fadeSpeed = 3f;
    public Color vignetteColor = Color.black;
    [Tooltip("Sorting order of the overlay canvas (below the fade overlay)")]
    public int sortingOrder = 100;

    private CanvasGroup canvasGroup;
    private float currentStrength;
    private float targetStrength;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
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
    /// Target strength is maxStrength at the door, falling linearly to 0 at range (measured in 2D).
    /// With instant set the overlay jumps to it; HKDoorTrigger passes false, so it eases.
    /// </summary>
    public void SetVignetteFromTrigger(Vector3 playerPos, Vector3 doorPos, float range, bool instant)
    {
        float distance = Vector2.Distance(playerPos, doorPos);
        float closeness = range > 0f ? 1f - Mathf.Clamp01(distance / range) : 0f;
        targetStrength = maxStrength * closeness;

        if (instant)
        {
            currentStrength = targetStrength;
            canvasGroup.alpha = currentStrength;
        }
    }

    public void ClearVignette()
    {
        targetStrength = 0f;
    }

    void Update()
    {
        if (currentStrength == targetStrength) return;

        // Unscaled, so the vignette keeps easing during slow motion or pauses.
        float step = fadeSpeed * Time.unscaledDeltaTime;
        currentStrength = currentStrength < targetStrength
            ? Mathf.Min(currentStrength + step, targetStrength)
            : Mathf.Max(currentStrength - step, targetStrength);
        canvasGroup.alpha = currentStrength;
    }

    private void BuildOverlay()
    {
        GameObject canvasGO = new GameObject("VignetteCanvas");
        canvasGO.transform.SetParent(transform, false);
        Canvas canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;
        canvasGroup = canvasGO.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;

        GameObject imageGO = new GameObject("Vignette");
        imageGO.transform.SetParent(canvasGO.transform, false);
        Image image = imageGO.AddComponent<Image>();
        image.sprite = CreateVignetteSprite();
        image.color = vignetteColor;
        image.raycastTarget = false;

        RectTransform rect = image.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// White ring texture, tinted by the Image colour: clear inside 40% of the half-size from the
    /// centre, rising smoothly to opaque at the edge midpoints and beyond.
    /// </summary>
    private Sprite CreateVignetteSprite()
    {
        int size = 64;
        Texture2D texture = new Texture2D(size, size);
        Vector2 center = new Vector2(size / 2f, size / 2f);
        float radius = size / 2f;

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dist = Vector2.Distance(new Vector2(x, y), center) / radius;
                float alpha = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((dist - 0.4f) / 0.6f));
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        texture.Apply();
        return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
    }
}
