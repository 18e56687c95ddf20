using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class EnemyTests
{
    readonly ITestOutputHelper o;
    public EnemyTests(ITestOutputHelper o) { this.o = o; }

    static GameObject Flyer<T>(Vector3 pos) where T : Component
    {
        var e = new GameObject(typeof(T).Name);
        e.layer = LayerMask.NameToLayer("Enemy");
        e.transform.position = pos;
        e.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
        e.AddComponent<SpriteRenderer>().sprite = Level.BlankSprite();
        e.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        e.AddComponent<T>();
        return e;
    }

    static GameObject Load(System.Action extra)
    {
        var player = Level.Load(() => { GameObject.Find("PatrolEnemy").transform.position = new Vector3(26f, -0.5f, 0f); extra(); });
        Debug.Echo = false;
        return player;
    }

    [Fact]
    public void Explore_J11()
    {
        GameObject e = null;
        var player = Load(() =>
        {
            GameObject.Find("PatrolEnemy").SetActive(false);
            e = Flyer<MossmirEnemy>(new Vector3(4f, 4f, 0f));
            e.GetComponent<MossmirEnemy>().obstacleLayer = LayerMask.GetMask("Ground", "Wall");
            Level.Player.transform.position = new Vector3(14f, -0.5f, 0f);
        });
        var rb = e.GetComponent<Rigidbody2D>();
        var an = e.GetComponent<Animator>();
        for (int i = 0; i < 300; i++)
        {
            Engine.Step(1f/60f);
            if (i == 60) player.transform.position = new Vector3(8f, -0.5f, 0f);
            if (i % 3 == 0) o.WriteLine($"t={Time.time:0.00} e={e.transform.position} v={rb.linearVelocity} {rb.bodyType} att={an.GetBool("Attack")} chase={an.GetBool("Chase")} pl={player.transform.position} hp={player.GetComponent<PlayerHealth>().CurrentHealth}");
        }
    }
}
