/*
 * Emits a short burst of trail particles each time Movement stops reporting grounded. The burst
 * runs at a set rate for a set time, and fractional particles carry over between frames.
 */
using UnityEngine;

public class JumpTrail : MonoBehaviour
{
    [Header("References")]
    public ParticleSystem trailParticles;
    
    [Header("Trail Settings")]
    [Tooltip("How long the trail emits after jumping (seconds).")]
    public float emitDuration = 0.2f;
    
    [Tooltip("Particles per second while emitting.")]
    public float emissionRate = 50f;

    private Movement movement;
    /// <summary>
    /// This starts as true, so a character already airborne on the first frame counts as leaving
    /// the ground.
    /// </summary>
    private bool wasGroundedLastFrame = true;
    private float emitTimer = 0f;
    private float particleAccumulator = 0f;
    
    void Awake()
    {
        movement = GetComponent<Movement>();
    }
    
    void LateUpdate()
    {
        if (trailParticles == null || movement == null) return;
        
        bool isGrounded = movement.IsGrounded;

        // Start emitting when we leave the ground (jump)
        if (wasGroundedLastFrame && !isGrounded)
        {
            emitTimer = emitDuration;
            particleAccumulator = 0f;
        }
        
        // Emit particles over time
        if (emitTimer > 0f)
        {
            // At 50 per second and 60 fps about 0.83 is added each frame. The first frame emits
            // nothing, and the second emits 1 with 0.67 left over.
            particleAccumulator += emissionRate * Time.deltaTime;
            int particlesToEmit = Mathf.FloorToInt(particleAccumulator);

            if (particlesToEmit > 0)
            {
                trailParticles.Emit(particlesToEmit);
                particleAccumulator -= particlesToEmit;
            }

            emitTimer -= Time.deltaTime;
        }
        
        wasGroundedLastFrame = isGrounded;
    }
}
