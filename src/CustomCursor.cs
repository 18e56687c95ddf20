/*
 * While enabled, applies a custom cursor texture or hides the cursor; when disabled, it restores
 * the default visible cursor.
 */
using UnityEngine;

public class CustomCursor : MonoBehaviour
{
    [Header("Cursor Settings")]
    public Texture2D cursorTexture;
    public Vector2 cursorHotspot = Vector2.zero;
    public CursorMode cursorMode;

    [Header("Visibility")]
    public bool showCursor = true;

    void Start()
    {
        // On the first enable both OnEnable and Start call SetCursor, so the same settings are
        // applied twice.
        SetCursor();
    }

    void OnEnable()
    {
        SetCursor();
    }

    void OnDisable()
    {
        ResetCursor();
    }

    void SetCursor()
    {
        if (showCursor)
        {
            Cursor.visible = true;
            if (cursorTexture != null)
            {
                // The hotspot is the click point in texture pixels, measured from the top-left
                // corner.
                Cursor.SetCursor(cursorTexture, cursorHotspot, cursorMode);
            }
        }
        else
        {
            Cursor.visible = false;
        }
    }

    void ResetCursor()
    {
        // A null texture reverts to the system default cursor.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        Cursor.visible = true;
    }
}
