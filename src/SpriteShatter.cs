/*
 * Breaks a sprite into a burst of small physics pieces around a hit point. ShatterSprite builds
 * each piece from scratch and gives it a random sub-rectangle of the source texture from
 * CreateFragmentSprite, plus the source's look and sorting. Each piece also gets a Rigidbody2D and
 * a VineFragment whose tuning is copied from a prefab before Initialize receives an outward
 * direction.
 */
using UnityEngine;

public class SpriteShatter : MonoBehaviour
{
    /// <summary>
    /// Returns early if the renderer, its sprite or the prefab is missing, and a fragmentCount of
    /// zero or less spawns nothing. The prefab is only read for its settings and is not
    /// instantiated.
    /// </summary>
    public static void ShatterSprite(
        SpriteRenderer sourceSpriteRenderer,
        Vector3 hitPosition,
        int fragmentCount,
        float spawnRadius,
        VineFragment fragmentPrefab)
    {
        if (sourceSpriteRenderer == null || sourceSpriteRenderer.sprite == null || fragmentPrefab == null)
        {
            return;
        }

        Sprite sourceSprite = sourceSpriteRenderer.sprite;
        Texture2D texture = sourceSprite.texture;

        for (int i = 0; i < fragmentCount; i++)
        {
            Vector2 randomOffset = Random.insideUnitCircle * spawnRadius;
            // Pieces spawn anywhere inside a circle of spawnRadius around the hit point.
            Vector3 fragmentPosition = hitPosition + new Vector3(randomOffset.x, randomOffset.y, 0f);

            GameObject fragmentObj = new GameObject("VineFragment");
            fragmentObj.transform.position = fragmentPosition;
            fragmentObj.transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));

            SpriteRenderer fragmentRenderer = fragmentObj.AddComponent<SpriteRenderer>();
            Rigidbody2D fragmentRb = fragmentObj.AddComponent<Rigidbody2D>();
            VineFragment fragmentComponent = fragmentObj.AddComponent<VineFragment>();

            Sprite fragmentSprite = CreateFragmentSprite(sourceSprite, texture);
            fragmentRenderer.sprite = fragmentSprite;
            fragmentRenderer.material = sourceSpriteRenderer.material;
            fragmentRenderer.color = sourceSpriteRenderer.color;
            fragmentRenderer.sortingLayerName = sourceSpriteRenderer.sortingLayerName;
            // One below the source, so pieces draw behind it.
            fragmentRenderer.sortingOrder = sourceSpriteRenderer.sortingOrder - 1;

            float randomScale = Random.Range(0.6f, 1f);
            // lossyScale fits a parentless object, so each piece matches the source's world size
            // before the random 0.6 to 1 factor.
            fragmentObj.transform.localScale = sourceSpriteRenderer.transform.lossyScale * randomScale;

            fragmentRb.bodyType = RigidbodyType2D.Dynamic;
            fragmentRb.mass = 0.5f;

            // Copied before Initialize so the settings are already in place when it is called.
            CopyComponentValues(fragmentPrefab, fragmentComponent);

            // Points from the hit point to the spawn point; with spawnRadius 0 the offset is zero
            // and normalized yields a zero vector.
            Vector2 throwDirection = (fragmentPosition - hitPosition).normalized;
            fragmentComponent.Initialize(throwDirection);
        }
    }

    /// <summary>
    /// Each call builds a new Sprite over the same texture. The chunk is 30 to 60 percent of each
    /// side and lies wholly inside the source rect. For a 100 by 40 rect with ratios 0.5 and 0.3,
    /// the chunk is 50 by 12, with its x offset drawn from 0 to 50 and its y offset from 0 to 28.
    /// </summary>
    static Sprite CreateFragmentSprite(Sprite sourceSprite, Texture2D sourceTexture)
    {
        Rect sourceRect = sourceSprite.textureRect;
        float chunkWidthRatio = Random.Range(0.3f, 0.6f);
        float chunkHeightRatio = Random.Range(0.3f, 0.6f);
        
        float chunkWidth = sourceRect.width * chunkWidthRatio;
        float chunkHeight = sourceRect.height * chunkHeightRatio;
        
        float chunkX = sourceRect.x + Random.Range(0f, sourceRect.width - chunkWidth);
        float chunkY = sourceRect.y + Random.Range(0f, sourceRect.height - chunkHeight);
        
        Rect fragmentRect = new Rect(chunkX, chunkY, chunkWidth, chunkHeight);
        Vector2 pivot = new Vector2(0.5f, 0.5f);

        return Sprite.Create(sourceTexture, fragmentRect, pivot, sourceSprite.pixelsPerUnit);
    }

    static void CopyComponentValues(VineFragment source, VineFragment destination)
    {
        destination.minForce = source.minForce;
        destination.maxForce = source.maxForce;
        destination.minTorque = source.minTorque;
        destination.maxTorque = source.maxTorque;
        destination.gravity = source.gravity;
        destination.fadeDelay = source.fadeDelay;
        destination.fadeDuration = source.fadeDuration;
    }
}
