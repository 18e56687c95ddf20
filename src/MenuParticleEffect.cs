/*
 * Sets up a ParticleSystem once at Start, adding one if the object has none, so it drifts fading
 * motes across a flat rectangle behind other renderers. The inspector fields are read only at that
 * point, and later edits to them do not reach the running system.
 */
using UnityEngine;

public class MenuParticleEffect : MonoBehaviour
{
    private ParticleSystem ps;
    [Header("Particle Settings")]
    public int maxParticles = 50;
    public float spawnRate = 1f;
    public Vector2 lifetimeRange = new Vector2(3f, 6f);
    public Vector2 sizeRange = new Vector2(0.1f, 0.3f);
    public Vector2 speedRange = new Vector2(0.5f, 2f);
    public Color startColor = new Color(1f, 0.5f, 0f, 0.8f);
    public Color endColor = new Color(1f, 0.2f, 0f, 0f);
    
    [Header("Spawn Area")]
    public float spawnWidth = 20f;
    public float spawnHeight = 12f;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        
        if (ps == null)
        {
            // ConfigureParticleSystem relies on ps being non-null, which this fallback ensures.
            ps = gameObject.AddComponent<ParticleSystem>();
        }

        ConfigureParticleSystem();
    }

    void ConfigureParticleSystem()
    {
        var main = ps.main;
        // Start speed is zero, so particles move only by the velocity-over-lifetime ranges set
        // below.
        main.startSpeed = 0f;
        // Two constants make each particle pick a random value in the range, here 3 to 6 seconds.
        main.startLifetime = new ParticleSystem.MinMaxCurve(lifetimeRange.x, lifetimeRange.y);
        main.startSize = new ParticleSystem.MinMaxCurve(sizeRange.x, sizeRange.y);
        main.startColor = startColor;
        main.maxParticles = maxParticles;
        // World space means particles already emitted stay where they are if the object moves.
        main.simulationSpace = ParticleSystemSimulationSpace.World;

        var emission = ps.emission;
        emission.rateOverTime = spawnRate;

        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Rectangle;
        // Zero depth flattens the emitter into a 20 by 12 rectangle with the defaults.
        shape.scale = new Vector3(spawnWidth, spawnHeight, 0f);

        var velocityOverLifetime = ps.velocityOverLifetime;
        velocityOverLifetime.enabled = true;
        // Sideways drift is symmetric around zero from speedRange.x, so the defaults give -0.5 to
        // 0.5, while vertical speed runs 0.5 to 2 upward.
        velocityOverLifetime.x = new ParticleSystem.MinMaxCurve(-speedRange.x, speedRange.x);
        velocityOverLifetime.y = new ParticleSystem.MinMaxCurve(speedRange.x, speedRange.y);
        // All three axes must share one curve mode, so z is a two-constant range of zero.
        velocityOverLifetime.z = new ParticleSystem.MinMaxCurve(0f, 0f);

        var colorOverLifetime = ps.colorOverLifetime;
        colorOverLifetime.enabled = true;
        // The alpha keys fade each particle from startColor.a, 0.8 by default, to 0, whatever
        // endColor's own alpha is.
        Gradient grad = new Gradient();
        grad.SetKeys(
            new GradientColorKey[] { 
                new GradientColorKey(startColor, 0f), 
                new GradientColorKey(endColor, 1f) 
            },
            new GradientAlphaKey[] { 
                new GradientAlphaKey(startColor.a, 0f), 
                new GradientAlphaKey(0f, 1f) 
            }
        );
        colorOverLifetime.color = grad;

        ParticleSystemRenderer renderer = ps.GetComponent<ParticleSystemRenderer>();
        // A negative sorting order draws the particles behind renderers with higher orders in the
        // same sorting layer.
        renderer.sortingOrder = -10;
        renderer.renderMode = ParticleSystemRenderMode.Billboard;
    }
}
