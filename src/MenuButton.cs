/*
 * Drives the hover, selection and press visuals of a UI menu button by reacting to pointer and
 * selection events. Pointer entry selects the attached Button, and the select and deselect
 * callbacks that follow show or hide two indicator objects, start or stop a per-frame pulse of
 * their scale and alpha, and fade the text and indicator colours toward the selected or normal
 * colour. A pointer press on a selected button runs a two-part flash through the pressed colour
 * instead. Colour changes go through three tracked colour fields, which one colour coroutine
 * updates and ApplyColors writes to the components, so each new fade or flash stops the previous
 * one first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections;

/// <summary>
/// Expects a Button on the same GameObject; without one, pointer entry neither selects the button
/// nor raises onHover.
/// </summary>
public class MenuButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, IPointerDownHandler, IPointerUpHandler
{
    [Header("Visual References")]
    public GameObject leftIndicator;
    public GameObject rightIndicator;
    public TextMeshProUGUI buttonText;
    
    [Header("Colors")]
    [Tooltip("Base color when button is not selected")]
    public Color normalColor = new Color(0.7f, 0.7f, 0.7f);    // Gray-ish
    
    [Tooltip("Color when button is hovered/selected")]
    public Color selectedColor = new Color(1f, 0.8f, 0.3f);    // Orange-gold
    
    [Tooltip("Flash color when button is pressed")]
    public Color pressedColor = new Color(1f, 1f, 0.5f);       // Bright yellow
    
    [Header("Glow Settings")]
    [Tooltip("Alpha multiplier when hovering/selected (makes triangles brighter)")]
    [Range(1f, 2f)]
    public float selectedAlphaMultiplier = 1.5f;
    
    [Tooltip("Scale multiplier when hovering/selected")]
    [Range(1f, 1.5f)]
    public float selectedScaleMultiplier = 1.1f;
    
    [Header("Transition Settings")]
    [Tooltip("Speed of color transitions")]
    public float colorTransitionSpeed = 8f;
    
    [Tooltip("Duration of press flash effect")]
    public float pressFadeDuration = 0.3f;
    
    [Header("Indicator Settings")]
    public float indicatorGlowIntensity = 2f;
    /// <summary>
    /// Scales Time.time inside PingPong, so at 1 the pulse goes bright to dim and back once every 2
    /// seconds.
    /// </summary>
    public float indicatorAnimationSpeed = 1f;

    [Header("Events")]
    public UnityEvent onHover;

    /// <summary>
    /// Cached in Awake; PulseIndicators and ApplyColors skip an indicator that has no Image.
    /// </summary>
    private Image leftIndicatorImage;
    private Image rightIndicatorImage;
    private bool isSelected = false;
    private bool isPressed = false;
    private Button button;
    /// <summary>
    /// Kept so a repeated OnSelect or an OnDeselect can stop the running pulse loop.
    /// </summary>
    private Coroutine pulseCoroutine;
    /// <summary>
    /// Shared by SmoothColorTransition and PressFlashEffect, so starting either one stops the other
    /// and only one coroutine writes the tracked colours.
    /// </summary>
    private Coroutine colorTransitionCoroutine;
    
    // Track current colors for smooth transitions
    private Color currentTextColor;
    private Color currentLeftIndicatorColor;
    private Color currentRightIndicatorColor;

    void Awake()
    {
        button = GetComponent<Button>();
        
        // Setup indicator images
        if (leftIndicator != null)
        {
            leftIndicatorImage = leftIndicator.GetComponent<Image>();
            // Indicators start hidden; only PulseIndicators turns them on.
            leftIndicator.SetActive(false);
        }
        
        if (rightIndicator != null)
        {
            rightIndicatorImage = rightIndicator.GetComponent<Image>();
            rightIndicator.SetActive(false);
        }
        
        // Initialize colors
        currentTextColor = normalColor;
        // Indicators start in the selected colour, so the first selection fade leaves their colour
        // unchanged and only the text visibly changes.
        currentLeftIndicatorColor = selectedColor;
        currentRightIndicatorColor = selectedColor;
        
        if (buttonText != null)
        {
            buttonText.color = currentTextColor;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (button != null && button.interactable)
        {
            // Selecting through the Button makes the EventSystem call OnSelect here, which is how
            // hovering reaches the selected visuals; keyboard or gamepad navigation reaches
            // OnSelect the same way.
            button.Select();
            onHover?.Invoke();
        }
    }

    /// <summary>
    /// Nothing resets on exit: the selected look stays until another object is selected and
    /// OnDeselect runs.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        // Handle visual reset in OnDeselect
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Sets the flag before the pulse starts, because the pulse loop runs only while it is
        // true.
        isSelected = true;
        
        // Smoothly transition to selected state
        TransitionToColor(selectedColor, selectedColor, selectedColor);
        
        // Start pulse effect on indicators
        if (pulseCoroutine != null)
        {
            // Stopping the old loop first keeps two pulses from both writing scale and alpha when
            // OnSelect arrives twice.
            StopCoroutine(pulseCoroutine);
        }
        pulseCoroutine = StartCoroutine(PulseIndicators());
    }

    public void OnDeselect(BaseEventData eventData)
    {
        // Clearing isSelected also makes a running flash return to normalColor if it reaches its
        // second half.
        isSelected = false;
        isPressed = false;
        
        // Stop pulse effect
        if (pulseCoroutine != null)
        {
            StopCoroutine(pulseCoroutine);
            pulseCoroutine = null;
        }
        
        // Hide indicators
        if (leftIndicator != null)
        {
            // Scale goes back to 1 because the pulse leaves it between 1.1 and 1.2; the indicators
            // then fade to normalColor while hidden, so the next selection fades them back up.
            leftIndicator.transform.localScale = Vector3.one;
            leftIndicator.SetActive(false);
        }
        if (rightIndicator != null)
        {
            rightIndicator.transform.localScale = Vector3.one;
            rightIndicator.SetActive(false);
        }
        
        // Smoothly transition back to normal
        TransitionToColor(normalColor, normalColor, normalColor);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Presses on an unselected button are ignored; pointer entry normally selects the button
        // first.
        if (!isSelected) return;
        
        isPressed = true;
        
        // Quick flash to bright yellow
        if (colorTransitionCoroutine != null)
        {
            StopCoroutine(colorTransitionCoroutine);
        }
        // Replaces any running fade, which the flash then picks up from the current tracked
        // colours.
        colorTransitionCoroutine = StartCoroutine(PressFlashEffect());
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Only clears the flag; the flash still runs its full duration whenever the pointer is
        // released.
        isPressed = false;
    }

    /// <summary>
    /// Shows the indicators, then each frame sets their scale and alpha from one PingPong value
    /// until isSelected turns false, and the loop exits on the next frame after that.
    /// </summary>
    private IEnumerator PulseIndicators()
    {
        if (leftIndicator != null)
        {
            leftIndicator.SetActive(true);
        }
        if (rightIndicator != null)
        {
            rightIndicator.SetActive(true);
        }

        while (isSelected)
        {
            // Create smooth pulsing effect
            float pulse = Mathf.PingPong(Time.time * indicatorAnimationSpeed, 1f);
            
            // Scale pulsing
            float scaleVariation = selectedScaleMultiplier + (pulse * 0.1f);
            
            // Alpha pulsing - goes from full brightness to slightly dimmer
            float alphaVariation = Mathf.Clamp01(selectedAlphaMultiplier - (pulse * 0.3f));
            
            // Apply to left indicator
            if (leftIndicatorImage != null)
            {
                leftIndicator.transform.localScale = Vector3.one * scaleVariation;
                // Keeps the RGB last written by ApplyColors and replaces only alpha, so the pulse
                // and colour fades can run together; a fade frame writes the full colour and
                // overrides this alpha until the pulse writes again.
                Color leftColor = leftIndicatorImage.color;
                leftIndicatorImage.color = new Color(leftColor.r, leftColor.g, leftColor.b, alphaVariation);
            }
            
            // Apply to right indicator
            if (rightIndicatorImage != null)
            {
                rightIndicator.transform.localScale = Vector3.one * scaleVariation;
                Color rightColor = rightIndicatorImage.color;
                rightIndicatorImage.color = new Color(rightColor.r, rightColor.g, rightColor.b, alphaVariation);
            }
            
            yield return null;
        }
    }

    /// <summary>
    /// Restarts from whatever the tracked colours hold now, so an interrupted fade continues from
    /// its current point.
    /// </summary>
    private void TransitionToColor(Color targetTextColor, Color targetLeftColor, Color targetRightColor)
    {
        if (colorTransitionCoroutine != null)
        {
            StopCoroutine(colorTransitionCoroutine);
        }
        colorTransitionCoroutine = StartCoroutine(SmoothColorTransition(targetTextColor, targetLeftColor, targetRightColor));
    }

    private IEnumerator SmoothColorTransition(Color targetTextColor, Color targetLeftColor, Color targetRightColor)
    {
        Color startTextColor = currentTextColor;
        Color startLeftColor = currentLeftIndicatorColor;
        Color startRightColor = currentRightIndicatorColor;
        
        float elapsed = 0f;
        // With the default speed 8, duration is 0.125 s, about 8 frames at 60 fps.
        float duration = 1f / colorTransitionSpeed;
        
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // On the last frame t can pass 1, and Color.Lerp clamps it; after the loop the exact
            // target colours are set anyway.
            float t = elapsed / duration;
            
            currentTextColor = Color.Lerp(startTextColor, targetTextColor, t);
            currentLeftIndicatorColor = Color.Lerp(startLeftColor, targetLeftColor, t);
            currentRightIndicatorColor = Color.Lerp(startRightColor, targetRightColor, t);
            
            ApplyColors();
            yield return null;
        }
        
        currentTextColor = targetTextColor;
        currentLeftIndicatorColor = targetLeftColor;
        currentRightIndicatorColor = targetRightColor;
        ApplyColors();
    }

    /// <summary>
    /// Fades from the current colours to pressedColor over half of pressFadeDuration, then back to
    /// the selected or normal colour over the other half.
    /// </summary>
    private IEnumerator PressFlashEffect()
    {
        Color flashTextColor = pressedColor;
        Color flashIndicatorColor = pressedColor;
        
        // Store the colors we should return to
        Color startTextColor = currentTextColor;
        Color startLeftColor = currentLeftIndicatorColor;
        Color startRightColor = currentRightIndicatorColor;
        
        // First half: go to bright flash
        float halfDuration = pressFadeDuration * 0.5f;
        // With the default 0.3 s each half lasts 0.15 s, and elapsed is reset between the halves.
        float elapsed = 0f;
        
        while (elapsed < halfDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / halfDuration;
            
            currentTextColor = Color.Lerp(startTextColor, flashTextColor, t);
            currentLeftIndicatorColor = Color.Lerp(startLeftColor, flashIndicatorColor, t);
            currentRightIndicatorColor = Color.Lerp(startRightColor, flashIndicatorColor, t);
            
            ApplyColors();
            yield return null;
        }
        
        // Set to full flash
        currentTextColor = flashTextColor;
        currentLeftIndicatorColor = flashIndicatorColor;
        currentRightIndicatorColor = flashIndicatorColor;
        ApplyColors();
        
        // Second half: fade back to current state (selected or normal)
        Color returnTextColor = isSelected ? selectedColor : normalColor;
        // The return colour is chosen when the first half ends, not at press time.
        Color returnIndicatorColor = isSelected ? selectedColor : normalColor;
        
        elapsed = 0f;
        while (elapsed < halfDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / halfDuration;
            
            currentTextColor = Color.Lerp(flashTextColor, returnTextColor, t);
            currentLeftIndicatorColor = Color.Lerp(flashIndicatorColor, returnIndicatorColor, t);
            currentRightIndicatorColor = Color.Lerp(flashIndicatorColor, returnIndicatorColor, t);
            
            ApplyColors();
            yield return null;
        }
        
        // Ensure we end at the correct color
        currentTextColor = returnTextColor;
        currentLeftIndicatorColor = returnIndicatorColor;
        currentRightIndicatorColor = returnIndicatorColor;
        ApplyColors();
        
        // Clears the press flag even if the pointer is still held down.
        isPressed = false;
    }

    private Color ClampColor(Color color)
    {
        // Clamp all channels, alpha included, to the 0..1 range
        return new Color(
            Mathf.Clamp01(color.r),
            Mathf.Clamp01(color.g),
            Mathf.Clamp01(color.b),
            Mathf.Clamp01(color.a)
        );
    }

    /// <summary>
    /// Writes the tracked colours to the text and both indicator images, alpha included; every fade
    /// and flash calls it once per frame and once more with the final values.
    /// </summary>
    private void ApplyColors()
    {
        if (buttonText != null)
        {
            buttonText.color = currentTextColor;
            // TextMeshPro multiplies the vertex colour by the face colour, so the face stays white
            // and the text shows currentTextColor itself.
            buttonText.faceColor = Color.white;
            // The text mesh and material are marked dirty so the new colour shows on this frame.
            buttonText.SetVerticesDirty();
            buttonText.SetMaterialDirty();
        }
        
        if (leftIndicatorImage != null)
        {
            leftIndicatorImage.color = currentLeftIndicatorColor;
        }
        
        if (rightIndicatorImage != null)
        {
            rightIndicatorImage.color = currentRightIndicatorColor;
        }
    }
}
