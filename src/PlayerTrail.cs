/*
 * Plays a particle trail behind the player while it rises fast through the air. Awake caches the
 * Movement and Rigidbody2D on the same object and sets the emission rate once. Update then keeps
 * the particle system on the player and starts or stops it from the grounded, wall-slide and
 * vertical-speed checks.
 */
using UnityEngine;

/// <summary>
/// Displays a trail effect behind the player when jumping in the air.
/// </summary>
public class PlayerTrail : MonoBehaviour
{
    [Header("Trail Settings")]
    [Tooltip("Enable trail while jumping in the air.")]
    public bool enableAirTrail = true;
    
    [Tooltip("Minimum vertical velocity to show trail (higher = only at jump start).")]
    public float minVelocityForTrail = 15f;
    
    [Tooltip("Particles emitted per second.")]
    public float emissionRate = 150f;

    [Header("Trail References")]
    [Tooltip("The ParticleSystem component for the trail.")]
    public ParticleSystem trailParticles;

    private Movement movement;
    private Rigidbody2D rb;
    private ParticleSystem.EmissionModule emission;

    void Awake()
    {
        movement = GetComponent<Movement>();
        rb = GetComponent<Rigidbody2D>();

        // Configure particle system
        if (trailParticles != null)
        {
            // The emission module is a handle onto the particle system, so setting its fields here
            // changes the system. emissionRate is read only at this point, so edits after Awake
            // have no effect.
            emission = trailParticles.emission;
            emission.enabled = true;
            emission.rateOverTime = emissionRate;
        }
    }

    void Update()
    {
        if (trailParticles == null || movement == null || rb == null)
        {
            return;
        }

        // Keep particles at player position
        trailParticles.transform.position = transform.position;

        // Check conditions: not grounded, not wall sliding, and moving upward
        bool shouldShowTrail = !movement.IsGrounded && !movement.isWallSliding;
        // The test is strictly greater. With the default 15, a rise of exactly 15 units per second
        // shows no trail, and the trail stops once the jump slows to that speed.
        bool isMovingUpward = rb.linearVelocity.y > minVelocityForTrail;

        // Enable/disable based on conditions
        if (enableAirTrail && shouldShowTrail && isMovingUpward)
        {
            if (!trailParticles.isPlaying)
            {
                trailParticles.Play();
            }
        }
        else
        {
            if (trailParticles.isPlaying)
            {
                // StopEmitting halts new particles but lets those already emitted live out their
                // lifetime, so the trail tails off instead of vanishing. Checking isPlaying means
                // Play and Stop are only called when the state changes.
                trailParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
}
