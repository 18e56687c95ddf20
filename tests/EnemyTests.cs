/*
 * Drives the enemies, their health, hit and death effects, their audio and the damage zone frame
 * by frame, then checks positions, velocities, animator bools, health values and recorded sounds.
 * Each test builds its scene by handing a lambda to Load or Level.Load. That lambda places the
 * player and adds or tunes enemies. The test then advances time with Engine.Step at a fixed 60 Hz
 * frame or with Engine.Run for a span, and reads state between steps. Sword hits come from Swing,
 * which holds J briefly through Program.Hold.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Enemy jobs: the level as the example builds it, enemies added as a scene would hold them.
public class EnemyTests
{
    /// <summary>
    /// One sixtieth of a second, so a loop of N steps covers N/60 s: 180 steps are 3 s, 90 are 1.5
    /// s and 45 are 0.75 s.
    /// </summary>
    const float Frame = 1f / 60f;

    // The level without its own patrol enemy (so it does not walk into these scenes), plus `extra`.
    static GameObject Load(System.Action extra)
    {
        // Seeding UnityEngine.Random before the level loads makes any value drawn from it repeat
        // on every run.
        Random.InitState(7);
        // The level's own patrol enemy is deactivated before extra runs, so GameObject.Find, which
        // skips inactive objects, no longer returns it. If the level has no object of that name,
        // Find returns null and SetActive throws.
        return Level.Load(() => { GameObject.Find("PatrolEnemy").SetActive(false); extra(); });
    }

    static void Place(GameObject go, float x, float y) => go.transform.position = new Vector3(x, y, 0f);

    // A flying enemy prefab: like the level's patrol enemy, with a gravity-free body.
    static GameObject Flyer<T>(float x, float y) where T : Component
    {
        // The object is named after T, so its name is the component type's name. The audio test
        // uses that name as the expected sound source.
        var enemy = new GameObject(typeof(T).Name);
        enemy.layer = LayerMask.NameToLayer("Enemy");
        Place(enemy, x, y);
        // A 1 x 1 box, so the half height of 0.5 is part of the landing height checked in the
        // death test.
        enemy.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
        enemy.AddComponent<SpriteRenderer>().sprite = Level.BlankSprite();
        enemy.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        // Zero gravity scale keeps the body from falling on its own, so any vertical velocity read
        // later comes from the enemy script.
        enemy.AddComponent<Rigidbody2D>().gravityScale = 0f;
        // T is added after the collider, renderer, animator and body, so those components already
        // exist when T is added.
        enemy.AddComponent<T>();
        return enemy;
    }

    /// <summary>
    /// 0.05 s is three frames at 60 Hz. An enemy placed at x 1.3 in front of the player is within
    /// reach of this swing.
    /// </summary>
    static void Swing() => Program.Hold(new[] { Key.J }, 0.05f);

    /// <summary>
    /// Calls Level.Load directly, so the level's own patrol enemy stays active. A second patrol
    /// enemy at x -2 is set to idleUntilDetected and must stay put while the player is 10 units
    /// away.
    /// </summary>
    [Fact]
    public void GroundPatrolEnemy_PatrolsToItsBoundThenEmergesChasesAndHurtsThePlayer()
    {
        GameObject hidden = null;
        var player = Level.Load(() =>
        {
            Place(Level.Player, -12f, -0.5f);
            hidden = Level.BuildPatrolEnemy(new Vector3(-2f, -0.5f, 0f));
            hidden.GetComponent<GroundPatrolEnemy>().idleUntilDetected = true;
        });
        // The checks below take this to be the level's own patrol enemy, which spawns at x 12.
        var patrol = GameObject.Find("PatrolEnemy").GetComponent<GroundPatrolEnemy>();
        float maxX = 0f;
        // Runs 3 s, keeping the farthest right x reached. 12 + 5 = 17, and the 16.8..17.3 range
        // allows the enemy to stop a little short of the bound or overshoot it.
        for (int i = 0; i < 180; i++) { Engine.Step(Frame); maxX = Mathf.Max(maxX, patrol.transform.position.x); }
        Assert.InRange(maxX, 16.8f, 17.3f);                      // spawn 12 + patrolRangeRight 5
        // Facing -1 and sitting more than half a unit left of its maximum shows that it turned
        // back rather than stopping at the bound.
        Assert.Equal(-1, patrol.FacingDirection);
        Assert.True(patrol.transform.position.x < maxX - 0.5f);
        // The precision argument 2 compares to two decimal places.
        Assert.Equal(-2f, hidden.transform.position.x, 2);       // hidden until the player comes near
        Assert.True(hidden.GetComponent<Animator>().GetBool("Idle"));

        // The player now stands 2.5 left of the hidden enemy. Within one second the enemy emerges,
        // moves left past -2.5 and hits the player: health drops from 5 to 4, and invincibility
        // follows the hit.
        Place(player, -4.5f, -0.5f);
        Engine.Run(1f);
        Assert.True(hidden.GetComponent<Animator>().GetBool("Emerge"));
        Assert.True(hidden.transform.position.x < -2.5f);
        var health = player.GetComponent<PlayerHealth>();
        Assert.Equal(4, health.CurrentHealth);
        Assert.True(health.IsInvincible);

        Place(player, 4.5f, -0.5f);                              // left of the patrol enemy's bound at 12 - 5
        // Moved to 9, between the player at 4.5 and the enemy's home at 12, so a leftward chase
        // runs into the bound at 12 - 5 = 7.
        Place(patrol.gameObject, 9f, -0.5f);
        float minX = 99f;
        bool chased = false;
        // Runs 1.5 s. chased records whether IsChasingPlayer was true on any frame. minX must stay
        // near the bound at 7 instead of reaching the player at 4.5.
        for (int i = 0; i < 90; i++)
        {
            Engine.Step(Frame);
            minX = Mathf.Min(minX, patrol.transform.position.x);
            chased |= patrol.IsChasingPlayer;
        }
        Assert.True(chased);
        Assert.InRange(minX, 6.8f, 8f);                          // the chase stops at the bound
    }

    /// <summary>
    /// Builds three patrol enemies. One stands on a 4-wide ledge and must turn at both edges. One
    /// walks right toward a block. One stands on a slab, has a block beside it and must turn at the
    /// block's face.
    /// </summary>
    [Fact]
    public void GroundPatrolEnemy_TurnsAtAWallAndAtALedge()
    {
        GameObject onLedge = null, byWall = null, onSlab = null;
        Load(() =>
        {
            Place(Level.Player, 3f, -0.5f);
            // Read as name, layer, centre and size: a centre of 20 with width 4 gives the 18..22
            // span, and the top at 3.5 carries the enemy at y 4.
            Level.Box("Ledge", "Ground", new Vector2(20f, 3f), new Vector2(4f, 1f));
            onLedge = Level.BuildPatrolEnemy(new Vector3(20f, 4f, 0f));
            // A block at x -10 that is 1 wide has its left face at -10.5, 1.5 to the right of the
            // enemy starting at -12.
            Level.Box("Block", "Ground", new Vector2(-10f, 0f), new Vector2(1f, 2f));
            byWall = Level.BuildPatrolEnemy(new Vector3(-12f, -0.5f, 0f));
            Level.Box("Block2", "Ground", new Vector2(26f, 0f), new Vector2(1f, 2f));
            Level.Box("Slab", "Ground", new Vector2(23.5f, -0.9f), new Vector2(4f, 0.2f));   // its own floor, touched after the wall
            onSlab = Level.BuildPatrolEnemy(new Vector3(24f, -0.3f, 0f));
        });
        float ledgeMin = 99f, ledgeMax = -99f, wallMax = -99f;
        for (int i = 0; i < 180; i++)
        {
            Engine.Step(Frame);
            ledgeMin = Mathf.Min(ledgeMin, onLedge.transform.position.x);
            ledgeMax = Mathf.Max(ledgeMax, onLedge.transform.position.x);
            wallMax = Mathf.Max(wallMax, byWall.transform.position.x);
        }
        // Both extremes stay at least half a unit inside the ledge's ends at 18 and 22, so the
        // enemy turned before stepping off. A y of 4 to one decimal shows it never fell.
        Assert.InRange(ledgeMin, 18.5f, 19.5f);                  // the ledge spans 18..22
        Assert.InRange(ledgeMax, 20.5f, 21.5f);
        Assert.Equal(4f, onLedge.transform.position.y, 1);
        Assert.True(wallMax <= -10.9f);                          // the block's face is at -10.5
        // Ending left of its start at -12 shows that it turned and walked back, not just stopped
        // at the face.
        Assert.True(byWall.transform.position.x < -12.5f);
        Assert.True(onSlab.transform.position.x < 23f);          // turned at the block's face at 25.5
    }

    /// <summary>
    /// For one second, with the player 12 units away, the enemy stays idle and its y stays within
    /// 0.6 of the spawn height 5. With the player below it, each frame's velocity is then sorted
    /// into chase, telegraph, dive and pause.
    /// </summary>
    [Fact]
    public void SimpleFlyingEnemy_IdlesThenChasesAboveThePlayerTelegraphsDivesAndRecovers()
    {
        GameObject enemy = null;
        var player = Load(() =>
        {
            Place(Level.Player, -12f, -0.5f);
            enemy = Flyer<SimpleFlyingEnemy>(0f, 5f);
            enemy.GetComponent<SimpleFlyingEnemy>().groundLayer = LayerMask.GetMask("Ground");
        });
        var rb = enemy.GetComponent<Rigidbody2D>();
        var animator = enemy.GetComponent<Animator>();
        Engine.Run(1f);
        Assert.True(animator.GetBool("Idle"));
        Assert.InRange(enemy.transform.position.y, 4.4f, 5.6f);

        Place(player, 0f, -0.5f);
        float telegraph = 0f, pause = 0f;
        bool chased = false, dived = false, again = false;
        for (int i = 0; i < 180 && !again; i++)
        {
            Engine.Step(Frame);
            Vector2 v = rb.linearVelocity;
            // Before the first dive, a downward speed between 1 and 10 counts as the chase
            // descending toward the player. The -10 bound keeps dive speeds out of this count.
            if (!dived && v.y < -1f && v.y > -10f) chased = true;
            // Frames spent holding still with Attack set before the dive add up to the telegraph
            // time. 0.4 s is 24 frames.
            if (!dived && animator.GetBool("Attack") && v == Vector2.zero) telegraph += Frame;
            // A downward speed of 14.9 or more marks the dive. After it, frames with zero velocity
            // add up to the recovery pause. The first moving frame after a pause sets again and
            // ends the loop.
            if (v.y <= -14.9f) dived = true;
            else if (dived && v == Vector2.zero) pause += Frame;
            else if (dived && pause > 0f) again = true;
        }
        Assert.True(chased);
        Assert.InRange(telegraph, 0.35f, 0.45f);                 // telegraphTime 0.4
        Assert.True(dived);
        Assert.InRange(pause, 0.45f, 0.55f);                     // recoveryTime 0.5
        Assert.True(again);
        // Over the whole sequence the player lost exactly one point.
        Assert.Equal(4, player.GetComponent<PlayerHealth>().CurrentHealth);
    }

    [Fact]
    public void FlyingEnemy_PatrolsItsBoxThenDiveAttacksAndPullsUp()
    {
        GameObject enemy = null;
        var player = Load(() =>
        {
            Place(Level.Player, -12f, -0.5f);
            enemy = Flyer<FlyingEnemy>(4f, 4f);
            var flyer = enemy.GetComponent<FlyingEnemy>();
            flyer.obstacleLayer = LayerMask.GetMask("Ground", "Wall");
            flyer.obstacleCheckDistance = 1f;
        });
        var rb = enemy.GetComponent<Rigidbody2D>();
        float travelled = 0f;
        Vector3 last = enemy.transform.position;
        // Runs 8 s of patrol. Every frame must lie in x 0.5..7.5 and y 1.5..6.5, which is a 6 x 4
        // box around the spawn (4, 4) with 0.5 of margin. A summed path over 4 shows that the
        // enemy actually moved.
        for (int i = 0; i < 480; i++)
        {
            Engine.Step(Frame);
            Vector3 p = enemy.transform.position;
            travelled += (p - last).magnitude;
            last = p;
            Assert.InRange(p.x, 0.5f, 7.5f);                     // patrol box 6 x 4 around the spawn
            Assert.InRange(p.y, 1.5f, 6.5f);
        }
        Assert.True(travelled > 4f);

        // With the player under the spawn, the enemy must within 4 s charge, then dive, then pull
        // up.
        Place(player, 4f, -0.5f);
        bool charged = false, dived = false, pulledUp = false;
        for (int i = 0; i < 240 && !pulledUp; i++)
        {
            Engine.Step(Frame);
            Vector2 v = rb.linearVelocity;
            if (enemy.GetComponent<Animator>().GetBool("Attack") && v == Vector2.zero) charged = true;
            // The dive is a speed within 0.1 of 12 with a downward part beyond 6, which is at
            // least 30 degrees below horizontal because 6/12 = sin 30. The pull-up is an upward
            // velocity of exactly 8.
            if (charged && v.y < -6f && Mathf.Abs(v.magnitude - 12f) < 0.1f) dived = true;
            if (dived && v.y == 8f) pulledUp = true;
        }
        Assert.True(charged && dived && pulledUp);
        Assert.Equal(4, player.GetComponent<PlayerHealth>().CurrentHealth);
    }

    [Fact]
    public void FlyingEnemy_ChaseSteersAwayFromAnObstacleAhead()
    {
        GameObject enemy = null;
        Load(() =>
        {
            Place(Level.Player, 9f, -0.5f);
            enemy = Flyer<FlyingEnemy>(2f, 1.5f);
            var flyer = enemy.GetComponent<FlyingEnemy>();
            flyer.obstacleLayer = LayerMask.GetMask("Ground", "Wall");
            flyer.obstacleCheckDistance = 1f;
            Level.Box("Pillar", "Wall", new Vector2(5f, 1.5f), new Vector2(1f, 1f));
        });
        float maxUp = 0f;
        // The pillar spans x 4.5..5.5 and y 1..2. At x 4.5, the line from (2, 1.5) to (9, -0.5) is
        // at y 1.5 - 2.5 * 2/7 ≈ 0.79, below the pillar's bottom. Over 0.75 s the upward velocity
        // must never exceed 0.
        for (int i = 0; i < 45; i++) { Engine.Step(Frame); maxUp = Mathf.Max(maxUp, enemy.GetComponent<Rigidbody2D>().linearVelocity.y); }
        Assert.Equal(0f, maxUp);                                 // the line to the player runs under the pillar, seen up-right: steers down, away
        Assert.True(enemy.transform.position.x > 4f);            // so it is not held at the pillar's face
    }

    [Fact]
    public void MossmirEnemy_PositionsAboveThePlayerTelegraphsDivesAndRecovers()
    {
        GameObject enemy = null;
        var player = Load(() =>
        {
            Place(Level.Player, -12f, -0.5f);
            enemy = Flyer<MossmirEnemy>(4f, 4f);
            enemy.GetComponent<MossmirEnemy>().obstacleLayer = LayerMask.GetMask("Ground", "Wall");
        });
        // Half a second with the player far away, then the player moves to x 8.
        Engine.Run(0.5f);
        Place(player, 8f, -0.5f);
        var rb = enemy.GetComponent<Rigidbody2D>();
        Vector3 atTelegraph = Vector3.zero;
        float telegraph = 0f, recovery = 0f;
        bool dived = false, again = false;
        for (int i = 0; i < 240 && !again; i++)
        {
            Engine.Step(Frame);
            Vector2 v = rb.linearVelocity;
            // A still, kinematic body before the dive counts as the telegraph. Its position on the
            // first such frame is kept to check the alignment.
            if (!dived && v == Vector2.zero && rb.bodyType == RigidbodyType2D.Kinematic)
            {
                if (telegraph == 0f) atTelegraph = enemy.transform.position;
                telegraph += Frame;
            }
            // The dive is 12 straight down on a dynamic body. Zero velocity after it counts toward
            // recovery, and the next moving frame sets again.
            if (v == Vector2.down * 12f && rb.bodyType == RigidbodyType2D.Dynamic) dived = true;
            else if (dived && v == Vector2.zero) recovery += Frame;
            else if (dived && recovery > 0f) again = true;
        }
        Assert.InRange(atTelegraph.x, 7.5f, 8.5f);               // within horizontalAlignThreshold
        Assert.InRange(atTelegraph.y, 0.7f, 2.5f);               // diveHeightAbovePlayer 2, -0.8..+1
        // The telegraph and the recovery each last about 0.3 s, roughly 18 frames.
        Assert.InRange(telegraph, 0.25f, 0.35f);
        Assert.True(dived);
        Assert.InRange(recovery, 0.25f, 0.35f);
        Assert.True(again);
        Assert.Equal(4, player.GetComponent<PlayerHealth>().CurrentHealth);
    }

    /// <summary>
    /// Both cases start from the telegraph height of 3.8. With maxDiveDistance 1 the dive stops 1
    /// lower, at 2.8. With 0, which is treated as unlimited, it descends until it is held above the
    /// ground, whose top is at -1, and stops at y 0.
    /// </summary>
    [Theory]
    [InlineData(1f, 2.8f)]    // stops after maxDiveDistance (telegraphed at 3.8)
    [InlineData(0f, 0f)]      // unlimited: stops minHeightAboveGround above the ground (top -1)
    public void MossmirEnemy_DiveStopsAtItsMaxDistanceOrAboveTheGround(float maxDive, float stopY)
    {
        GameObject enemy = null;
        var player = Load(() =>
        {
            enemy = Flyer<MossmirEnemy>(8f, 4f);
            var mossmir = enemy.GetComponent<MossmirEnemy>();
            mossmir.obstacleLayer = LayerMask.GetMask("Ground", "Wall");
            mossmir.maxDiveDistance = maxDive;
            mossmir.diveHeightAbovePlayer = 3.5f;
            Place(Level.Player, 8f, -0.5f);
        });
        var rb = enemy.GetComponent<Rigidbody2D>();
        // Steps for up to 2 s until the body turns dynamic, which marks the start of the dive.
        for (int i = 0; i < 120 && rb.bodyType != RigidbodyType2D.Dynamic; i++) Engine.Step(Frame);
        Place(player, 14f, -0.5f);                               // the player steps aside as it dives
        // Steps for up to 1 s while the dive lasts. A body that is kinematic again shows the dive
        // ended on its own. The final y is checked to within 0.2.
        for (int i = 0; i < 60 && rb.bodyType == RigidbodyType2D.Dynamic; i++) Engine.Step(Frame);
        Assert.Equal(RigidbodyType2D.Kinematic, rb.bodyType);
        Assert.Equal(stopY, enemy.transform.position.y, 0.2);
    }

    [Fact]
    public void EnemyHealth_SwordHitKnocksBackAndFlashes_LastHitDiesFallsFadesAndDestroys()
    {
        GameObject enemy = null;
        // A material built with no shader serves only as a marker: when sharedMaterial is this
        // exact object, the flash is on.
        var flash = new Material((Shader)null);
        var player = Load(() =>
        {
            // Placed just in front of the player, where Swing reaches it. A detection range of 0
            // and no bob keep it from moving on its own.
            enemy = Flyer<SimpleFlyingEnemy>(1.3f, -0.3f);
            var flyer = enemy.GetComponent<SimpleFlyingEnemy>();
            flyer.detectionRange = 0f;
            flyer.idleBobAmount = 0f;
            var h = enemy.GetComponent<EnemyHealth>();
            h.maxHealth = 2;
            h.flashMaterial = flash;
            h.fallToGroundOnDeath = true;
            h.groundLayer = LayerMask.GetMask("Ground");
            h.waitForDeathAnimation = false;
            h.deathKnockbackForceX = 3f;
            var effect = enemy.AddComponent<EnemyDeathEffect>();
            effect.hitAnimationPrefab = Level.VfxPrefab("HitAnimation");
            effect.deathAnimationPrefab = Level.VfxPrefab("DeathAnimation");
        });
        var health = enemy.GetComponent<EnemyHealth>();
        var rb = enemy.GetComponent<Rigidbody2D>();
        var sprite = enemy.GetComponent<SpriteRenderer>();
        int deaths = 0;
        // Counts OnDeath invocations. Exactly one is expected, including after the object is
        // destroyed.
        health.OnDeath.AddListener(() => deaths++);
        Engine.Run(0.3f);

        // The first hit takes health from 2 to 1. It knocks the enemy up and away at over 5 on
        // both axes, puts on the flash material, spawns the hit animation, and leaves the player's
        // soul at 11.
        Swing();
        Assert.Equal(1, health.currentHealth);
        Assert.True(rb.linearVelocity.x > 5f && rb.linearVelocity.y > 5f);
        Assert.Same(flash, sprite.sharedMaterial);
        Assert.NotNull(GameObject.Find("HitAnimation(Clone)"));
        Assert.Equal(11, player.GetComponent<PlayerHealth>().CurrentSoul);
        Engine.Run(3f);                                          // flies back to its post
        // By now the flash has ended, and the renderer no longer uses the flash material.
        Assert.NotSame(flash, sprite.sharedMaterial);

        // The second swing kills the enemy. The loop then runs for up to 5 s until the falling
        // corpse settles and IsLockedToGround turns true.
        Swing();
        Assert.Equal(1, deaths);
        Assert.True(health.IsDead);
        for (int i = 0; i < 300 && !health.IsLockedToGround; i++) Engine.Step(Frame);
        Assert.True(health.IsLockedToGround);
        Assert.Equal(0f, enemy.transform.position.y, 1);         // ground top -1 + half height + groundOffsetOnDeath
        // The death animation appears after a delay: it is absent at landing and present one
        // second later, while the sprite's alpha fades into 0.05..0.8.
        Assert.Null(GameObject.Find("DeathAnimation(Clone)"));
        Engine.Run(1f);
        Assert.NotNull(GameObject.Find("DeathAnimation(Clone)"));
        Assert.InRange(sprite.color.a, 0.05f, 0.8f);
        Engine.Run(1f);
        // Uses Unity's overloaded equality, which is true once the object has been destroyed even
        // though the reference is still held.
        Assert.True(enemy == null);
        Assert.Equal(1, deaths);
    }

    [Fact]
    public void EnemyHealth_TwoQuickHitsGiveTheAnimatorBack_ACorpseThatDoesNotFallStaysPut()
    {
        GameObject enemy = null;
        Load(() =>
        {
            Place(Level.Player, -12f, -0.5f);
            enemy = Level.BuildPatrolEnemy(new Vector3(8f, -0.5f, 0f));
            var h = enemy.GetComponent<EnemyHealth>();
            // With both knockback forces at 0, the only movement left is the enemy's own patrol.
            h.knockbackForceX = h.knockbackForceY = 0f;
        });
        var health = enemy.GetComponent<EnemyHealth>();
        Engine.Run(0.3f);
        // The two hits land one frame apart. The Animator must still be enabled 0.3 s after the
        // second hit.
        health.TakeDamage(1, Vector2.right);
        Engine.Step(Frame);
        health.TakeDamage(1, Vector2.right);                     // within the first hit's 0.1 s flash
        Engine.Run(0.3f);
        Assert.True(enemy.GetComponent<Animator>().enabled);
        health.TakeDamage(1, Vector2.right);                     // dies, fallToGroundOnDeath off: colliders go, death knockback up
        Engine.Run(0.5f);
        // Half a second after death, y is still the spawn height -0.5 to one decimal.
        Assert.Equal(-0.5f, enemy.transform.position.y, 1);
    }

    [Fact]
    public void HitAndDeathEffects_RemoveThemselves()
    {
        GameObject enemy = null;
        Load(() =>
        {
            var impact = GameObject.CreatePrefab("Impact");
            impact.AddComponent<HitImpactVFX>();
            var combat = Level.Player.GetComponent<PlayerCombat>();
            // Maps the Enemy layer, which Flyer puts enemies on, to the impact prefab, so the
            // sword hit spawns Impact(Clone).
            combat.layerHitVFXs = new[] { new PlayerCombat.LayerHitVFX { targetLayer = LayerMask.GetMask("Enemy"), vfxPrefab = impact } };
            enemy = Flyer<SimpleFlyingEnemy>(1.3f, -0.3f);
            enemy.GetComponent<SimpleFlyingEnemy>().detectionRange = 0f;
            // One hit point, so the single swing kills the enemy and both death prefabs spawn.
            enemy.GetComponent<EnemyHealth>().maxHealth = 1;
            var effect = enemy.AddComponent<EnemyDeathEffect>();
            effect.deathAnimationPrefab = Level.VfxPrefab("Burst");
            effect.deathAnimationPrefab.AddComponent<AutoDestroyVFX>();
            effect.orangeDeathAnimationPrefab = Level.VfxPrefab("Embers");
            effect.orangeDeathAnimationPrefab.AddComponent<ParticleAutoDestroy>();
            // Each system stops after 0.5 s and its particles live 0.3 s, so all are done by about
            // 0.8 s. That is long before the 10 s lifetimes set below, so removal within the 1.8 s
            // checked here does not come from those lifetimes.
            foreach (var prefab in new[] { effect.deathAnimationPrefab, effect.orangeDeathAnimationPrefab })
            {
                var main = prefab.GetComponent<ParticleSystem>().main;
                main.loop = false;
                main.duration = 0.5f;
                main.startLifetime = 0.3f;
            }
            effect.deathAnimationLifetime = effect.orangeDeathAnimationLifetime = 10f;
        });
        Engine.Run(0.3f);
        Swing();
        // The impact's child sprite and its texture are kept so that later checks can show they
        // were destroyed along with it.
        var dot = GameObject.Find("Impact(Clone)").GetComponentInChildren<SpriteRenderer>().sprite;
        var texture = dot.texture;
        var template = GameObject.CreatePrefab("FragmentTemplate").AddComponent<VineFragment>();
        // Shatters the enemy's sprite into 4 fragments with the template. The count is checked at
        // once, and none may remain 1.8 s later.
        SpriteShatter.ShatterSprite(enemy.GetComponent<SpriteRenderer>(), enemy.transform.position, 4, 0.5f, template);
        Assert.Equal(4, Object.FindObjectsByType<VineFragment>(FindObjectsSortMode.None).Length);
        Engine.Run(0.6f);
        Assert.Null(GameObject.Find("Impact(Clone)"));           // lineDuration 0.5, before PlayerCombat's 2 s
        Assert.True(dot == null && texture == null);             // its runtime sprites and textures go with it
        Assert.NotNull(GameObject.Find("Burst(Clone)"));
        Assert.NotNull(GameObject.Find("Embers(Clone)"));
        Engine.Run(1.2f);
        Assert.Null(GameObject.Find("Burst(Clone)"));            // particles done, before the 10 s lifetime
        Assert.Null(GameObject.Find("Embers(Clone)"));
        Assert.Empty(Object.FindObjectsByType<VineFragment>(FindObjectsSortMode.None));
    }

    [Fact]
    public void EnemyAudio_SwitchesIdleAndChaseThenPlaysHitDeathAndDecaySoundsAfterDeath()
    {
        GameObject bush = null, flyer = null;
        var player = Load(() =>
        {
            Place(Level.Player, -12f, -0.5f);
            bush = Level.BuildPatrolEnemy(new Vector3(1.3f, -0.5f, 0f));
            bush.name = "Bush";
            var ground = bush.GetComponent<GroundPatrolEnemy>();
            // Speeds of 0 keep the bush at x 1.3, in reach of the swing, while it still switches
            // between idle and chase.
            ground.patrolSpeed = ground.chaseSpeed = 0f;
            ground.detectionRange = 3f;
            Level.Placeholders(bush.AddComponent<BushEnemyAudioController>());
            flyer = Flyer<SimpleFlyingEnemy>(1.3f, 0.6f);
            var flying = flyer.GetComponent<SimpleFlyingEnemy>();
            flying.chaseSpeed = flying.idleBobAmount = 0f;
            flying.detectionRange = 3f;
            var flyerAudio = flyer.AddComponent<FlyingEnemyAudioController>();
            Level.Placeholders(flyerAudio);
            flyerAudio.deathDecaySound = Level.Clip("flyerDecay");
            // Two hit points each and no knockback, so both enemies stay in reach: the first swing
            // hits them and the second kills them.
            foreach (var h in new[] { bush, flyer }.Select(e => e.GetComponent<EnemyHealth>()))
            {
                h.maxHealth = 2;
                h.knockbackForceX = h.knockbackForceY = 0f;
                h.deathKnockbackForceX = h.deathKnockbackForceY = 0f;
            }
        });
        // True if any recorded play matches the clip, the source name if one is given, and a time
        // at or after after.
        bool Played(string clip, string source = null, float after = 0f) =>
            AudioSource.Played.Any(s => s.Clip == clip && (source == null || s.Source == source) && s.Time >= after);
        var loop = flyer.GetComponent<FlyingEnemyAudioController>().loopAudioSource;
        // After 3.2 s idle, the bush has played an idle sound, and the flyer's loop source is
        // playing the idle loop.
        Engine.Run(3.2f);
        Assert.True(Played("idleSounds", "Bush"));
        Assert.True(Played("idleLoopSound") && loop.isPlaying);

        // The player at x 0 is 1.3 from both enemies, inside their detection range of 3. The bush
        // plays its emerge sound, and the flyer's loop switches to the chasing clip.
        Place(player, 0f, -0.5f);
        Engine.Run(0.6f);
        Assert.True(Played("emergeToChaseSound", "Bush"));
        Assert.Equal("chasingLoopSound", loop.clip.name);

        Swing();
        Assert.True(Played("hitSounds", "Bush") && Played("hitSounds", flyer.name));
        Engine.Run(0.6f);
        Swing();
        Assert.True(bush.GetComponent<EnemyHealth>().IsDead && flyer.GetComponent<EnemyHealth>().IsDead);
        // The dead bush has its patrol script disabled.
        Assert.False(bush.GetComponent<GroundPatrolEnemy>().enabled);
        Assert.True(Played("lastHitSounds", "Bush") && Played("lastHitSounds", flyer.name));
        Engine.Run(0.3f);                                        // after the death flash: laid on the ground
        foreach (var name in new[] { "Bush", flyer.name })
            foreach (var clip in new[] { "groundImpactSounds", "deathExplosionSounds" })
                Assert.True(Played(clip, name), name + " " + clip);
        // Takes the time of the first ground impact sound. The decay sounds must start at least
        // 0.29 s after it, 0.01 short of deathDecayDelay 0.3, to allow for frame timing.
        float landed = AudioSource.Played.First(s => s.Clip == "groundImpactSounds").Time;
        Engine.Run(0.4f);                                        // deathDecayDelay 0.3
        Assert.True(Played("deathDecaySound", "DeathDecayAudioSource", landed + 0.29f));
        Assert.True(Played("flyerDecay", "DeathDecayAudioSource", landed + 0.29f));
    }

    [Fact]
    public void DamageZone_HurtsThePlayerWhoWalksIn()
    {
        // An empty builder leaves only the level's own damage zone and player.
        var player = Load(() => { });
        var health = player.GetComponent<PlayerHealth>();
        Program.Hold(new[] { Key.A }, 1f);                       // the level's zone is at x -6
        // One point lost, with invincibility after the hit.
        Assert.Equal(4, health.CurrentHealth);
        Assert.True(health.IsInvincible);
    }

    /// <summary>
    /// The player starts inside an 8 x 3 trigger zone and stays there. The time between the first
    /// and second hit depends on continuousDamage.
    /// </summary>
    [Theory]
    [InlineData(false, 1.8f)] // again as soon as invincibility (0.3 s freeze + 1.5 s) ends
    [InlineData(true, 2f)]    // again after damageInterval, which outlasts the invincibility
    public void DamageZone_HurtsAPlayerWhoStaysAgain(bool continuous, float secondHitAfter)
    {
        var player = Load(() =>
        {
            var zone = Level.Box("WideZone", "Default", new Vector2(10f, 0f), new Vector2(8f, 3f));
            // As a trigger, the zone overlaps the player without blocking it.
            zone.GetComponent<BoxCollider2D>().isTrigger = true;
            var damage = zone.AddComponent<DamageZone>();
            damage.continuousDamage = continuous;
            damage.damageInterval = 2f;
            Place(Level.Player, 10f, -0.5f);
        });
        var health = player.GetComponent<PlayerHealth>();
        // Waits up to 10 frames for the first hit, from 5 to 4. Time.time then marks that hit.
        for (int i = 0; i < 10 && health.CurrentHealth == 5; i++) Engine.Step(Frame);
        Assert.Equal(4, health.CurrentHealth);
        float first = Time.time;
        // Waits up to 3 s for the second hit.
        for (int i = 0; i < 180 && health.CurrentHealth == 4; i++) Engine.Step(Frame);
        Assert.Equal(3, health.CurrentHealth);
        // With continuous off, the next hit comes when the 0.3 + 1.5 = 1.8 s of invincibility
        // ends. With continuous on, it waits the 2 s damageInterval, which is longer than 1.8.
        Assert.Equal(secondHitAfter, Time.time - first, 0.05);
    }
}
