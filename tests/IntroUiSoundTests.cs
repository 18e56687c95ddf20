/*
 * Covers the intro cutscene, the menu buttons with their ember particles and cursor, world
 * prompts, the dropdown sample, ambient audio with its diagnostics log, and a few visual effects,
 * all on the frame-stepped engine. BuildIntro assembles the intro on top of the level. The intro
 * tests first call the static ResetForNewGame on IntroSequence and IntroAudioMuter, because a
 * finished intro is skipped when the scene loads again, as the first test shows. LoadPlain gives
 * the UI-only tests an empty registered scene instead of the level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;

// Intro, menu, prompts, dropdown sample, ambient sound and visuals.
public class IntroUiSoundTests
{
    const float Frame = 1f / 60f;

    // A plain scene for the UI-only jobs.
    static void LoadPlain(Action build)
    {
        // Reset clears the engine, the builder is registered under Plain and run when the scene
        // loads, and one frame is stepped before returning.
        Engine.Reset();
        SceneManager.RegisterScene("Plain", build);
        SceneManager.LoadScene("Plain");
        Engine.Step(Frame);
    }

    /// <summary>
    /// Sets alpha to 1, so an Image tint can be compared with a button colour by its RGB channels
    /// alone.
    /// </summary>
    static Color Rgb(Color c) => new Color(c.r, c.g, c.b, 1f);

    // The intro scene's part (no enemy): a 3 s timeline, the HUD's canvas group (hidden), the hidden heal prompt, the blur,
    // ambience left off for the fade, a scene sound and the timeline's sword object.
    static IntroSequence BuildIntro()
    {
        IntroSequence intro = null;
        Level.Load(() =>
        {
            // DestroyImmediate removes the enemy at once, rather than at the end of the frame as
            // Destroy does.
            UnityEngine.Object.DestroyImmediate(GameObject.Find("PatrolEnemy"));
            new GameObject("IntroAudioMuter").AddComponent<IntroAudioMuter>();
            GameObject player = Level.Player;
            var director = new GameObject("IntroTimeline").AddComponent<PlayableDirector>();
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.fixedDuration = 3.0;
            director.playableAsset = timeline;

            GameObject hud = GameObject.Find("HUD");
            var prompt = Level.Child(hud, "HealPrompt", Vector3.zero);
            prompt.AddComponent<IntroHealPrompt>();
            prompt.SetActive(false);

            var blur = new GameObject("RadialBlur").AddComponent<RadialBlurEffect>();
            blur.blurMaterial = new Material(Shader.Find("RadialBlur"));

            var cave = new GameObject("CaveAmbience");
            var ambience = cave.AddComponent<SpatialAmbientAudio>();
            ambience.ambientClip = Level.Clip("cave");
            ambience.volume = 0.6f;
            // Starts inactive, so the ambience is silent until the intro turns it on. The later
            // checks expect the cave at 0.6 and the music at 0.8, the volumes set here.
            cave.SetActive(false);
            var waterfall = new GameObject("Waterfall").AddComponent<AudioSource>();
            waterfall.clip = Level.Clip("waterfall");
            waterfall.loop = true;

            intro = new GameObject("IntroSequence").AddComponent<IntroSequence>();
            intro.timeline = director;
            // These scripts are off during the cutscene and are expected back on after the heal.
            intro.scriptsToDisable = new MonoBehaviour[] { player.GetComponent<Movement>(), player.GetComponent<PlayerCombat>() };
            intro.playerAnimator = player.GetComponentInChildren<Animator>();
            // Keeps the original controller. During the timeline the animator's controller is
            // null, and afterwards this one is back.
            intro.playerAnimatorController = intro.playerAnimator.runtimeAnimatorController;
            intro.playerHealth = player.GetComponent<PlayerHealth>();
            intro.uiCanvasGroup = hud.AddComponent<CanvasGroup>();
            intro.uiCanvasGroup.alpha = 0f;
            intro.healPromptUI = prompt;
            intro.radialBlur = blur;
            intro.audioObjectsToFade.Add(cave);
            var music = new GameObject("MusicAmbience").AddComponent<AudioSource>();
            music.clip = Level.Clip("music");
            music.volume = 0.8f;
            music.gameObject.SetActive(false);
            intro.audioObjectsToFade.Add(music.gameObject);
            // The sequence removes this object once the timeline has stopped, which is checked at
            // 3.2 s.
            intro.objectToDestroy = new GameObject("Sword start");
        });
        return intro;
    }

    [Fact]
    public void IntroMutesFadesPlaysTimelineHealsThenReturnsControls_AndIsSkippedOnTheNextVisit()
    {
        IntroSequence.ResetForNewGame();
        IntroAudioMuter.ResetForNewGame();
        IntroSequence intro = BuildIntro();
        GameObject player = Level.Player;
        var movement = player.GetComponent<Movement>();
        var health = intro.playerHealth;
        var fade = GameObject.Find("FadeImage").GetComponent<Image>();
        var blur = intro.radialBlur.blurMaterial;
        // Right after loading, the listener is muted, the fade image is opaque, the timeline is
        // playing, movement is off and the animator controller is cleared.
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(1f, fade.color.a);
        Assert.Equal(PlayState.Playing, intro.timeline.state);
        Assert.False(movement.enabled);
        Assert.Null(intro.playerAnimator.runtimeAnimatorController);

        // After 1 s the fade and the mute are lifted, the blur is above 0.5 strength and the HUD
        // is still hidden.
        Engine.Run(1f);
        Assert.Equal(0f, fade.color.a);
        Assert.Equal(1f, AudioListener.volume);
        Assert.True(blur.GetFloat("_BlurStrength") > 0.5f);
        Assert.Equal(0f, intro.uiCanvasGroup.alpha);

        Engine.Run(2.2f); // the timeline stopped at 3 s
        Assert.Equal(PlayState.Paused, intro.timeline.state);
        Assert.NotNull(intro.playerAnimator.runtimeAnimatorController);
        // After the timeline, health is 2 and soul is 99, and the HUD is partway through fading
        // in.
        Assert.Equal(2, health.CurrentHealth);
        Assert.Equal(99, health.CurrentSoul);
        Assert.InRange(intro.uiCanvasGroup.alpha, 0.01f, 0.99f);
        Assert.Null(GameObject.Find("Sword start"));

        Engine.Run(1.5f);
        Assert.Equal(1f, intro.uiCanvasGroup.alpha);
        var cave = GameObject.Find("CaveAmbience").GetComponent<AudioSource>();
        Assert.True(cave.isPlaying);
        Assert.Equal(0.6f, cave.volume, 3);
        Assert.Equal(0.8f, GameObject.Find("MusicAmbience").GetComponent<AudioSource>().volume, 3);
        var promptGroup = intro.healPromptUI.GetComponent<CanvasGroup>();
        var pulse = new List<float>();
        // Over one second the prompt's alpha must drop below 0.5 and rise above 0.9.
        for (int i = 0; i < 60; i++) { Engine.Step(Frame); pulse.Add(promptGroup.alpha); }
        Assert.True(pulse.Min() < 0.5f && pulse.Max() > 0.9f, "the heal prompt pulses");
        Assert.False(movement.enabled);

        // Holding Q for 4.7 s heals from 2 to 5. Movement and combat come back, and the prompt is
        // destroyed.
        Keyboard.current.SetKey(Key.Q, true);
        Engine.Run(4.7f);
        Keyboard.current.SetKey(Key.Q, false);
        Engine.Run(0.6f);
        Assert.Equal(5, health.CurrentHealth);
        Assert.True(movement.enabled && player.GetComponent<PlayerCombat>().enabled);
        Assert.Null(GameObject.Find("HealPrompt"));

        // Loads the level scene again without resetting the intro. Sound, the HUD, movement and
        // full health are in place straight away.
        SceneManager.LoadScene(Level.SceneName);
        Engine.Run(0.1f);
        Assert.Equal(1f, AudioListener.volume);
        Assert.Equal(1f, GameObject.Find("Waterfall").GetComponent<AudioSource>().volume);
        Assert.Equal(1f, GameObject.Find("HUD").GetComponent<CanvasGroup>().alpha);
        Assert.Null(GameObject.Find("HealPrompt"));
        Assert.Null(GameObject.Find("IntroTimeline"));
        Assert.True(Level.Player.GetComponent<Movement>().enabled);
        Assert.Equal(5, Level.Player.GetComponent<PlayerHealth>().CurrentHealth);
    }

    [Fact]
    public void WithoutAHealPromptQStillHealsAndControlsReturn()
    {
        IntroSequence.ResetForNewGame();
        IntroAudioMuter.ResetForNewGame();
        IntroSequence intro = BuildIntro();
        intro.healPromptUI = null;
        // With no heal prompt set, 3.5 s takes the intro past the timeline. A 0.1 s tap of Q then
        // heals to 5 within 5 s and gives control back.
        Engine.Run(3.5f);
        Program.Hold(new[] { Key.Q }, 0.1f);
        Engine.Run(5f);
        Assert.Equal(5, intro.playerHealth.CurrentHealth);
        Assert.True(Level.Player.GetComponent<Movement>().enabled);
    }

    [Fact]
    public void MenuButtonHoverSelectsDeselectsAndFlashes_EmbersAndCursorAreSetUp()
    {
        MenuButton play = null, quit = null;
        CustomCursor cursor = null;
        var cursorTexture = new Texture2D(8, 8);
        int hovers = 0;
        LoadPlain(() =>
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            // Builds a button with a left and a right indicator Image and a TMP label, all as
            // children.
            MenuButton Make(string name)
            {
                var b = Level.Child(canvas.gameObject, name, Vector3.zero);
                b.AddComponent<Button>();
                var mb = b.AddComponent<MenuButton>();
                mb.leftIndicator = Level.Child(b, "Left", Vector3.zero);
                mb.leftIndicator.AddComponent<Image>();
                mb.rightIndicator = Level.Child(b, "Right", Vector3.zero);
                mb.rightIndicator.AddComponent<Image>();
                mb.buttonText = Level.Child(b, "Text", Vector3.zero).AddComponent<TextMeshProUGUI>();
                return mb;
            }
            play = Make("Play");
            play.onHover = new UnityEngine.Events.UnityEvent();
            play.onHover.AddListener(() => hovers++);
            quit = Make("Quit");
            new GameObject("Embers").AddComponent<MenuParticleEffect>();
            cursor = new GameObject("Cursor").AddComponent<CustomCursor>();
            cursor.cursorTexture = cursorTexture;
        });
        // The pointer event is passed straight to the button handlers, without real mouse input.
        var pointer = new PointerEventData(EventSystem.current);
        Assert.False(play.leftIndicator.activeSelf);
        Assert.Equal(play.normalColor, play.buttonText.color);

        // Hovering selects the button in the EventSystem, fires onHover once, shows both
        // indicators and tints the text and the indicator with selectedColor.
        play.OnPointerEnter(pointer);
        Engine.Run(0.2f);
        Assert.Equal(play.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Equal(1, hovers);
        Assert.True(play.leftIndicator.activeSelf && play.rightIndicator.activeSelf);
        Assert.Equal(play.selectedColor, play.buttonText.color);
        Assert.Equal(Color.white, play.buttonText.faceColor); // TMP shows color times faceColor
        Assert.Equal(play.selectedColor, Rgb(play.rightIndicator.GetComponent<Image>().color));

        play.OnPointerDown(pointer);
        Engine.Run(0.15f);
        // Mid-press, the text's blue channel rises above 0.45. 0.2 s after release it is back at
        // selectedColor.
        Assert.True(play.buttonText.color.b > 0.45f, "flashes toward pressedColor");
        play.OnPointerUp(pointer);
        Engine.Run(0.2f);
        Assert.Equal(play.selectedColor, play.buttonText.color);

        // Hovering another button deselects the first: its indicators hide and its text returns to
        // normalColor.
        quit.OnPointerEnter(pointer);
        Engine.Run(0.2f);
        Assert.False(play.leftIndicator.activeSelf || play.rightIndicator.activeSelf);
        Assert.Equal(play.normalColor, play.buttonText.color);
        Assert.True(quit.leftIndicator.activeSelf);

        // MenuParticleEffect has set up a ParticleSystem on the Embers object with these settings.
        var embers = GameObject.Find("Embers").GetComponent<ParticleSystem>();
        Assert.Equal(50, embers.main.maxParticles);
        Assert.Equal(ParticleSystemShapeType.Rectangle, embers.shape.shapeType);
        Assert.Equal(new Vector3(20f, 12f, 0f), embers.shape.scale);
        Assert.True(embers.velocityOverLifetime.enabled && embers.colorOverLifetime.enabled);
        var v = embers.velocityOverLifetime; // Unity needs one curve mode on all three axes
        Assert.True(v.x.mode == v.y.mode && v.y.mode == v.z.mode);
        Assert.Equal(-10, embers.GetComponent<ParticleSystemRenderer>().sortingOrder);

        // The cursor texture is set while CustomCursor is enabled and is cleared when it is
        // disabled.
        Assert.Same(cursorTexture, Cursor.currentTexture);
        cursor.enabled = false;
        Assert.Null(Cursor.currentTexture);
    }

    [Fact]
    public void PromptsFadeInNearThePlayerAndOutAway_AndTheirCanvasesAreCleanedUp()
    {
        // The lever's prompt sits at (1, -0.5) with its own canvas. The far lever sits 20 away.
        // The signpost shares the lever's position but has no ProximityPromptCanvas. The trigger
        // zone of the sign covers the area around x 0.
        Canvas leverCanvas = null, lever2Canvas = null, signCanvas = null, postCanvas = null;
        GameObject lever = null, lever2 = null, post = null;
        Level.Load(() =>
        {
            UnityEngine.Object.DestroyImmediate(GameObject.Find("PatrolEnemy"));
            lever = new GameObject("Lever");
            lever.transform.position = new Vector3(1f, -0.5f, 0f);
            var prompt = lever.AddComponent<ProximityPrompt>();
            prompt.promptText = "Attack";
            leverCanvas = new GameObject("LeverPromptCanvas").AddComponent<Canvas>();
            prompt.promptCanvas = leverCanvas;
            prompt.promptTextComponent = Level.Child(leverCanvas.gameObject, "Text", Vector3.zero).AddComponent<TextMeshProUGUI>();
            leverCanvas.gameObject.AddComponent<ProximityPromptCanvas>().parentObject = lever;

            lever2 = new GameObject("FarLever");
            lever2.transform.position = new Vector3(20f, -0.5f, 0f);
            lever2Canvas = new GameObject("FarLeverCanvas").AddComponent<Canvas>();
            lever2.AddComponent<ProximityPrompt>().promptCanvas = lever2Canvas;
            lever2Canvas.gameObject.AddComponent<ProximityPromptCanvas>().parentObject = lever2;

            post = new GameObject("Signpost");
            post.transform.position = lever.transform.position;
            postCanvas = new GameObject("SignpostCanvas").AddComponent<Canvas>();
            post.AddComponent<ProximityPrompt>().promptCanvas = postCanvas;

            var sign = Level.Box("SignZone", "Default", new Vector2(0f, -0.5f), new Vector2(2f, 2f));
            sign.GetComponent<BoxCollider2D>().isTrigger = true;
            signCanvas = Level.Child(sign, "SignCanvas", Vector3.zero).AddComponent<Canvas>();
            sign.AddComponent<TriggerPrompt>().promptCanvas = signCanvas;
        });
        // The CanvasGroups exist right after loading. The prompts show and hide through their
        // alpha.
        var leverGroup = leverCanvas.GetComponent<CanvasGroup>();
        var signGroup = signCanvas.GetComponent<CanvasGroup>();
        Engine.Run(1f);
        Assert.Equal("Attack", leverCanvas.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.True(leverCanvas.gameObject.activeSelf && leverGroup.alpha > 0.9f);
        Assert.True(signGroup.alpha > 0.8f);
        Assert.False(lever2Canvas.gameObject.activeSelf);

        // Walking left for 0.4 s and waiting 1.5 s takes the player past -2.5, out of range: the
        // lever's canvas turns inactive and the sign's fades out.
        Program.Hold(new[] { Key.A }, 0.4f);
        Engine.Run(1.5f);
        Assert.True(Level.Player.transform.position.x < -2.5f);
        Assert.False(leverCanvas.gameObject.activeSelf);
        Assert.True(signGroup.alpha < 0.05f);

        Program.Hold(new[] { Key.D }, 0.4f);
        Engine.Run(1f);
        Assert.True(leverCanvas.gameObject.activeSelf && leverGroup.alpha > 0.9f);
        Assert.True(signGroup.alpha > 0.8f);

        // When the owners are destroyed, the far lever's hidden canvas goes within one frame. The
        // shown lever's canvas outlasts that frame and goes after a 2 s fade-out.
        UnityEngine.Object.Destroy(lever);
        UnityEngine.Object.Destroy(lever2);
        UnityEngine.Object.Destroy(post);
        Engine.Step(Frame);
        Assert.True(lever2Canvas == null, "a hidden prompt's canvas goes with it");
        Assert.False(leverCanvas == null);
        Engine.Run(2f);
        Assert.True(leverCanvas == null, "a shown prompt's canvas fades out, then goes");
        Assert.True(postCanvas == null, "also without a ProximityPromptCanvas of its own");
    }

    [Fact]
    public void DropdownSampleWritesBothValuesOrTheErrorText()
    {
        TextMeshProUGUI text = null;
        TMP_Dropdown plain = null, withPlaceholder = null;
        Button button = null;
        LoadPlain(() =>
        {
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            text = Level.Child(canvas.gameObject, "Result", Vector3.zero).AddComponent<TextMeshProUGUI>();
            plain = Level.Child(canvas.gameObject, "Plain", Vector3.zero).AddComponent<TMP_Dropdown>();
            plain.AddOptions(new List<string> { "A", "B", "C" });
            withPlaceholder = Level.Child(canvas.gameObject, "WithPlaceholder", Vector3.zero).AddComponent<TMP_Dropdown>();
            withPlaceholder.placeholder = Level.Child(withPlaceholder.gameObject, "Placeholder", Vector3.zero).AddComponent<TextMeshProUGUI>();
            withPlaceholder.AddOptions(new List<string> { "X", "Y" });
            // A value of -1 leaves the placeholder dropdown with no selection, which produces the
            // error text on the first click.
            withPlaceholder.value = -1;
            var sample = canvas.gameObject.AddComponent<DropdownSample>();
            // The sample's fields are private, so they are set by name through reflection. A wrong
            // name makes GetField return null, and SetValue then throws.
            foreach (var (field, value) in new (string, object)[] { ("text", text), ("dropdownWithoutPlaceholder", plain), ("dropdownWithPlaceholder", withPlaceholder) })
                typeof(DropdownSample).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sample, value);
            button = Level.Child(canvas.gameObject, "Button", Vector3.zero).AddComponent<Button>();
            button.onClick.AddListener(sample.OnButtonClick);
        });
        var click = new PointerEventData(null);

        button.OnPointerClick(click);
        Assert.Equal("Error: Please make a selection", text.text);

        plain.value = 2;
        withPlaceholder.value = 1;
        button.OnPointerClick(click);
        // The values shown are indices: option C is 2 and Y is 1.
        Assert.Equal("Selected values:\n2 - 1", text.text);
    }

    [Fact]
    public void AmbientLoopsAndOneShotsPlay_AndDiagnosticsLogThePlayersSources()
    {
        // The seed makes the random sound picks and intervals repeat on each run.
        UnityEngine.Random.InitState(7);
        Level.Load(() =>
        {
            var manager = new GameObject("Ambience").AddComponent<AmbientSoundManager>();
            manager.ambientLoop = Level.Clip("caveLoop");
            manager.randomSounds = new[] { Level.Clip("drip"), Level.Clip("rock") };
            manager.randomSoundIntervalMin = 1f;
            manager.randomSoundIntervalMax = 2f;
            new GameObject("Waterfall").AddComponent<SpatialAmbientAudio>().ambientClip = Level.Clip("waterfall");
            new GameObject("Wind").AddComponent<SpatialAmbientSound>().ambientClip = Level.Clip("wind");
            var creak = new GameObject("Creak").AddComponent<SpatialAmbientSound>();
            creak.ambientClip = Level.Clip("creak");
            // A one-shot every 1 to 1.5 s at a fixed 0.3 volume. The bell below neither loops nor
            // plays on awake, so it never sounds.
            creak.loop = false;
            creak.volume = 0.3f;
            creak.volumeVariation = 0f;
            creak.intervalMin = 1f;
            creak.intervalMax = 1.5f;
            var bell = new GameObject("Bell").AddComponent<SpatialAmbientSound>();
            bell.ambientClip = Level.Clip("bell");
            bell.loop = bell.playOnAwake = false;
            new GameObject("Diagnostics").AddComponent<AudioDiagnostics>();
        });
        Engine.Run(3f);
        var played = AudioSource.Played;
        AudioSource loop = GameObject.Find("AmbientLoopSource").GetComponent<AudioSource>();
        Assert.True(loop.isPlaying && loop.loop);
        // The manager creates its own loop source and random source, which play at 0.2 and 0.3.
        // The builder sets neither volume.
        Assert.Contains(played, p => p.Source == "AmbientLoopSource" && p.Clip == "caveLoop" && Mathf.Approximately(p.Volume, 0.2f));
        Assert.Contains(played, p => p.Source == "RandomSoundSource" && (p.Clip == "drip" || p.Clip == "rock") && Mathf.Approximately(p.Volume, 0.3f));
        AudioSource waterfall = GameObject.Find("Waterfall").GetComponent<AudioSource>();
        Assert.True(waterfall.isPlaying && waterfall.loop);
        Assert.Equal(0.5f, waterfall.volume);
        Assert.Contains("SpatialAmbientAudio: Playing waterfall", Debug.Logged);
        Assert.True(GameObject.Find("Wind").GetComponent<AudioSource>().isPlaying);
        Assert.InRange(played.Count(p => p.Source == "Creak"), 2, 3); // at 0, then every 1 to 1.5 s
        Assert.All(played.Where(p => p.Source == "Creak"), p => Assert.Equal(0.3f, p.Volume, 3));
        Assert.DoesNotContain(played, p => p.Source == "Bell");

        // Counts every AudioSource in the player hierarchy, inactive ones included. The
        // diagnostics must log that total and one indented line per source.
        int sources = Level.Player.GetComponentsInChildren<AudioSource>(true).Length;
        Assert.Contains("AudioListener.volume: 1", Debug.Logged);
        Assert.Contains("Total AudioSources in Player hierarchy: " + sources, Debug.Logged);
        Assert.Equal(sources, Debug.Logged.Count(l => l.StartsWith("  - ")));

        var ambience = waterfall.GetComponent<SpatialAmbientAudio>();
        // A 1 s fade-out is cut into after 0.2 s by a 0.2 s fade-in. 1.5 s later the source must
        // still be playing at its 0.5 volume.
        ambience.FadeOut(1f);
        Engine.Run(0.2f);
        ambience.FadeIn(0.2f); // the fade-out still running must not stop it later
        Engine.Run(1.5f);
        Assert.True(waterfall.isPlaying && waterfall.volume == 0.5f);
    }

    [Fact]
    public void GodRayBuildsAndFlickers_SunSetsItsDirection_BlurTintsTheBlade()
    {
        GameObject sun = null, blade = null;
        LoadPlain(() =>
        {
            new GameObject("GodRay").AddComponent<SimpleGodRay>();
            sun = new GameObject("Sun");
            sun.transform.rotation = Quaternion.Euler(30f, 45f, 0f);
            sun.AddComponent<LumenSun>();
            blade = new GameObject("Blade");
            blade.AddComponent<SpriteRenderer>().color = new Color(0.4f, 0.4f, 0.4f, 1f);
            blade.AddComponent<WeaponBlurEffect>();
        });
        // SimpleGodRay builds a child Ray Quad scaled 2 x 8. Its texture is 64 pixels wide, and
        // its alpha at the top row 63 is above that near the bottom.
        Transform ray = GameObject.Find("GodRay").transform.Find("Ray Quad");
        var rayRenderer = ray.GetComponent<SpriteRenderer>();
        Assert.Equal(new Vector3(2f, 8f, 1f), ray.localScale);
        Assert.Equal(64, rayRenderer.sprite.texture.width);
        Assert.True(rayRenderer.sprite.texture.GetPixel(32, 63).a > rayRenderer.sprite.texture.GetPixel(32, 1).a);
        var alphas = new List<float>();
        // Alpha is sampled after each of four 1 s runs. The samples must differ and stay within
        // 0.19..0.41.
        for (int i = 0; i < 4; i++) { Engine.Run(1f); alphas.Add(rayRenderer.color.a); }
        Assert.True(alphas.Distinct().Count() > 1, "the ray flickers");
        Assert.All(alphas, a => Assert.InRange(a, 0.19f, 0.41f));

        // LumenSun publishes the direction toward the sun, the negated forward vector, as the
        // global LUMEN_SunDir with w 0.
        Vector3 toSun = -sun.transform.forward;
        Assert.Equal(new Vector4(toSun.x, toSun.y, toSun.z, 0f), Shader.GetGlobalVector("LUMEN_SunDir"));

        // WeaponBlurEffect turns the 0.4 grey blade's red channel to 0.6 and its alpha to 0.7.
        Color tinted = blade.GetComponent<SpriteRenderer>().color;
        Assert.Equal(0.6f, tinted.r, 3);
        Assert.Equal(0.7f, tinted.a, 3);
    }
}
