/*
 * Shakes the Cinemachine camera by moving the position composer's target offset and rolling the
 * object's local rotation with Perlin noise, scaled by a trauma value held in 0..1. Trigger
 * methods add trauma and choose how fast it decays. Update shakes and decays it each frame until
 * it drops to near zero, then restores the offset and rotation captured in Awake. A static
 * Instance exposes the first copy, and later copies destroy their own GameObject.
 */
using UnityEngine;
using Unity.Cinemachine;

public class CameraShake : MonoBehaviour
{
    [Header("Shake Parameters")]
    [SerializeField] private float maxPositionShake = 3f;
    [SerializeField] private float maxRotationShake = 2f;
    [SerializeField] private float shakeFrequency = 25;
    [SerializeField] private float currentRecoverySpeed = 1.5f;
    [SerializeField] private float traumaExponent = 2f;

    [Header("Trauma System (Hollow Knight Style)")]
    [SerializeField] private float trauma = 0f;
    [Header("Trauma Amounts")]
    [SerializeField] private float hitTrauma = 0.3f;
    [SerializeField] private float hitTraumaRecoverySpeed = 2f;
    [SerializeField] private float deathTrauma = 0.8f;
    [SerializeField] private float deathTraumaRecoverySpeed = 0.3f;

    private CinemachinePositionComposer positionComposer;
    private CinemachineCamera cinemachineCamera;
    private Vector3 originalOffset;
    private Quaternion originalRotation;
    private float seed;

    // Singleton instance
    public static CameraShake Instance { get; private set; }

    private void Awake()
    {
        // Set up singleton
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        positionComposer = GetComponent<CinemachinePositionComposer>();
        cinemachineCamera = GetComponent<CinemachineCamera>();

        if (positionComposer != null)
        {
            originalOffset = positionComposer.TargetOffset;
        }

        if (cinemachineCamera != null)
        {
            originalRotation = transform.localRotation;
        }

        // One random noise row per instance; seed, seed + 1 and seed + 2 give the X, Y and roll
        // channels separate noise.
        seed = Random.value * 1000f;
    }

    private void Update()
    {
        if (positionComposer == null || trauma <= 0f)
        {
            return;
        }

        // With exponent 2, trauma 0.5 becomes 0.25, so with maxPositionShake 3 the offsets reach
        // about ±0.75 and small trauma shakes little.
        float shakeAmount = Mathf.Pow(trauma, traumaExponent);

        // Position shake
        float offsetX = maxPositionShake * (Mathf.PerlinNoise(seed, Time.unscaledTime * shakeFrequency) * 2f - 1f);
        // Noise of roughly 0..1 is mapped to -1..1, and unscaled time keeps the shake moving while
        // Time.timeScale is 0.
        float offsetY = maxPositionShake * (Mathf.PerlinNoise(seed + 1f, Time.unscaledTime * shakeFrequency) * 2f - 1f);
        Vector3 desiredOffset = new Vector3(offsetX, offsetY, 0f) * shakeAmount;
        positionComposer.TargetOffset = originalOffset + desiredOffset;

        // Rotation shake
        if (cinemachineCamera != null)
        {
            float rotation = maxRotationShake * (Mathf.PerlinNoise(seed + 2f, Time.unscaledTime * shakeFrequency) * 2f - 1f) * shakeAmount;
            transform.localRotation = originalRotation * Quaternion.Euler(0f, 0f, rotation);
        }

        // Recover
        trauma = Mathf.Clamp01(trauma - currentRecoverySpeed * Time.unscaledDeltaTime);

        // Reset when trauma is very low
        if (trauma <= 0.01f)
        {
            // Below 0.01 the shake snaps off and the baseline is written back once; later Updates
            // then return early.
            trauma = 0f;
            positionComposer.TargetOffset = originalOffset;
            if (cinemachineCamera != null)
            {
                transform.localRotation = originalRotation;
            }
        }
    }

    /// <summary>
    /// Trigger a hit shake
    /// </summary>
    public void TriggerHitShake(float duration)
    {
        AddTrauma(hitTrauma);
        // The latest trigger sets the decay rate for all accumulated trauma. With the defaults, a
        // lone hit (0.3 at 2 per second) fades in about 0.15 seconds, and a lone death (0.8 at
        // 0.3) fades in about 2.6 seconds.
        currentRecoverySpeed = hitTraumaRecoverySpeed;
    }

    /// <summary>
    /// Trigger a death shake
    /// </summary>
    public void TriggerDeathShake()
    {
        AddTrauma(deathTrauma);
        currentRecoverySpeed = deathTraumaRecoverySpeed;
    }

    /// <summary>
    /// Add trauma with custom amount
    /// </summary>
    public void AddTrauma(float amount)
    {
        trauma = Mathf.Clamp01(trauma + amount);
    }
}
