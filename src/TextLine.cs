/*
 * Holds one line's text with its optional font, size, color and delay, plus hidden slots for a
 * TextMeshPro text component and a canvas group.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Serializable lets Unity save this plain class and edit it inside a component's inspector fields.
/// </summary>
[System.Serializable]
public class TextLine
{
    [TextArea(1, 3)]
    public string text = "";

    [Tooltip("Font asset for this line (leave empty to use default)")]
    public TMP_FontAsset font;

    [Tooltip("Font size for this line (0 = use default)")]
    public int customFontSize = 0;

    [Tooltip("Text color for this line")]
    public Color textColor = Color.white;

    [Tooltip("Delay before this line appears (0 = use default)")]
    public float customDelay = 0f;

    // Runtime data - not visible in inspector
    [HideInInspector] public TextMeshProUGUI textComponent;
    [HideInInspector] public CanvasGroup canvasGroup;
}
