/*
 * Checks the level-editing components and visual effects by what they do to the scene. Each test
 * builds objects with Make and Child, often while they are inactive so that fields are set before
 * they start. It then advances frames and asserts on transforms, materials, hide flags or captured
 * log output. The constructor records every Unity log message in logs, which the debug channel and
 * colour changer tests read. Private serialized fields are filled through Set, and colours are
 * compared with the tolerance in Near.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Level-editing helpers and visual effects.
public class EditorAndEffectsTests : World
{
    /// <summary>
    /// Every message logged while this test instance runs, in arrival order; tests assert on its
    /// contents or on its being empty.
    /// </summary>
    readonly List<(string text, LogType type)> logs = new List<(string, LogType)>();

    public EditorAndEffectsTests()
    {
        // The stack trace is dropped and only text and type are kept, so assertions compare the
        // exact message text, trailing newlines included.
        Application.logMessageReceived += (text, stack, type) => logs.Add((text, type));
    }

    // What the inspector sets on a serialized private field.
    static void Set(object target, string field, object value)
    {
        // Searches public and non-public instance fields by exact name; GetField returns null for
        // a name that does not exist, so the call then throws a NullReferenceException instead of
        // skipping the value.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    static void Near(Color expected, Color actual)
    {
        // Sums the absolute differences of all four channels, so the colours must agree to within
        // 0.01 in total, not per channel; on failure the message shows both colours.
        Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b)
            + Mathf.Abs(expected.a - actual.a) < 0.01f, expected + " vs " + actual);
    }

    static Material Mat(string name, Color color)
    {
        // Built on the Standard shader so that setting color sets the main colour, which later
        // assertions read back.
        var mat = new Material(Shader.Find("Standard")) { name = name };
        mat.color = color;
        return mat;
    }

    // ---------- Level-editing helpers ----------

    [Theory]
    [InlineData(RuntimePlatform.WindowsPlayer, true, true)]
    [InlineData(RuntimePlatform.WebGLPlayer, false, false)]
    public void ALevelIsPreparedForThePlatformItLoadsOn(RuntimePlatform platform, bool particlesKept, bool instancing)
    {
        // The platform is set before the LevelEditor is added, so the editor sees WebGL or Windows
        // when it runs.
        EngineHost.platform = platform;
        var level = new GameObject("Level");
        var props = Child(level, "Props");
        var mat = Mat("Rock", Color.gray);
        // The empty second slot shows that a null material does not stop the preparation;
        // instancing is then checked on the Rock material itself.
        Child(props, "Rock", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterials = new[] { mat, null };
        var fire = Child(props, "Fire", typeof(ParticleSystem));
        var oldWand = Child(props, "Old Wand", typeof(WandScript));
        var dummy = Child(level, "Dummy Player");

        level.AddComponent<LevelEditor>().dummyPlayer = dummy;
        // One frame lets the editor run. On WebGL the ParticleSystem is removed while its
        // GameObject and Transform remain. On both platforms the old wand is destroyed, which is
        // why a Unity null comparison is used, the dummy player is deactivated and a
        // LootRandomizer is added to the level root.
        Frames(1);

        Assert.Equal(particlesKept, fire.GetComponent<ParticleSystem>() != null);
        Assert.NotNull(fire.GetComponent<Transform>());
        Assert.Equal(instancing, mat.enableInstancing);
        Assert.True(oldWand == null);
        Assert.False(dummy.activeSelf);
        Assert.NotNull(level.GetComponent<LootRandomizer>());
    }

    [Fact]
    public void RandomLevelNamesAreAnAdjectiveAndANoun()
    {
        // Seeding Unity's random generator with 7 twice shows that the name depends only on that
        // state: the first name after reseeding equals names[0].
        Random.InitState(7);
        var names = Enumerable.Range(0, 40).Select(i => new RandomNames().RandomName).ToList();
        // Each name is two capitalised words of letters and hyphens with one space between them;
        // more than 20 distinct names out of 40 rules out a constant result.
        Assert.All(names, n => Assert.Matches(@"^[A-Z][A-Za-z-]+ [A-Z][A-Za-z-]+$", n));
        Assert.True(names.Distinct().Count() > 20);
        Random.InitState(7);
        Assert.Equal(names[0], new RandomNames().RandomName);
    }

    [Theory]
    [InlineData(false, 1f, 2f, 3f)]
    [InlineData(true, 4f, 4f, 4f)]
    public void SnapNScaleKeepsTransformAndFieldsInStep(bool scaleWholeObject, float sx, float sy, float sz)
    {
        var go = Make("Crate", typeof(SnapNScale));
        var snap = go.GetComponent<SnapNScale>();
        go.transform.position = new Vector3(1, 2, 3);
        go.transform.eulerAngles = new Vector3(0, 90, 0);
        // With scale (1, 2, 6), the uniformScale read back below is 3, the mean (1 + 2 + 6) / 3.
        go.transform.localScale = new Vector3(1, 2, 6);

        // The scene view repaints: the fields follow the transform.
        go.SendMessage("OnDrawGizmos");
        Assert.Equal((1f, 2f, 3f), (snap.xPos, snap.yPos, snap.zPos));
        Assert.Equal(90, snap.yRot, 0.01);
        Assert.Equal(3f, snap.uniformScale);

        // A field is edited in the inspector: the transform follows the fields.
        snap.xPos = 5; snap.zRot = 45; snap.zScale = 3; snap.uniformScale = 4;
        // With scaleWholeObject off, the per-axis fields win and give (1, 2, 3), since only zScale
        // changed from 6 to 3; with it on, uniformScale 4 is applied to every axis as (4, 4, 4).
        snap.scaleWholeObject = scaleWholeObject;
        // Position and rotation follow the fields in both cases: xPos 5 moves x, and zRot 45 sets
        // the z Euler angle.
        go.SendMessage("OnValidate");
        Assert.Equal(new Vector3(5, 2, 3), go.transform.position);
        Assert.Equal(45, go.transform.eulerAngles.z, 0.01);
        Assert.Equal(new Vector3(sx, sy, sz), go.transform.localScale);
    }

    [Theory]
    [InlineData("Level Editor", true, HideFlags.HideInHierarchy, HideFlags.HideInHierarchy | HideFlags.NotEditable)]
    [InlineData("GameIsland", true, HideFlags.None, HideFlags.None)]
    [InlineData("Launcher", true, HideFlags.None, HideFlags.None)]
    [InlineData("Esports Launcher", true, HideFlags.None, HideFlags.None)]
    [InlineData("Level Editor", false, HideFlags.None, HideFlags.None)]
    public void HelpersAreHiddenFromTheHierarchyOutsideTheGameScenes(string scene, bool hide, HideFlags childFlags, HideFlags layerFlags)
    {
        // Both objects are assigned inside the scene builder, so they exist only after LoadScene
        // has run and two frames have passed.
        GameObject tavern = null, layers = null;
        EngineHost.RegisterScene(scene, () =>
        {
            tavern = new GameObject("Tavern");
            // Kept inactive while objectsToHide and hidden are filled, so the component starts
            // with them already in place.
            tavern.SetActive(false);
            var hider = tavern.AddComponent<HideChildGameObjects>();
            hider.objectsToHide.Add(Child(tavern, "Barrels").transform);
            hider.hidden = hide;
            tavern.SetActive(true);

            layers = new GameObject("Terrain Layers");
            layers.SetActive(false);
            Child(layers, "Layer 1");
            layers.AddComponent<HideLayers>();
            // hideLayers is a private serialized field, so it is set through reflection as the
            // inspector would set it.
            Set(layers.GetComponent<HideLayers>(), "hideLayers", hide);
            layers.SetActive(true);
        });
        SceneManager.LoadScene(scene);
        Frames(2);

        Assert.Equal(childFlags, tavern.transform.GetChild(0).hideFlags);
        // Flags appear only in the Level Editor scene with hiding on: the listed child gets
        // HideInHierarchy, and each terrain layer gets HideInHierarchy plus NotEditable. In
        // GameIsland, Launcher and Esports Launcher, or with hiding off, every flag stays None.
        Assert.Equal(hide ? layerFlags : HideFlags.None, layers.transform.GetChild(0).gameObject.hideFlags);
    }

    [Theory]
    [InlineData(false, "plain", null, null)]
    [InlineData(true, "plain", "hi\n ", LogType.Log)]
    [InlineData(true, "lines", "a\nb\n", LogType.Error)]
    [InlineData(true, "tagged", "<b>[<color=#FF0000FF>Audio</color>]</b> hi\n ", LogType.Warning)]
    [InlineData(true, "object", "<b>[<color=#FF0000FF>DebugChannelSO</color>]</b> hi\n ", LogType.Log)]
    [InlineData(false, "override", "<b>[Audio]</b> hi\n ", LogType.Log)]
    [InlineData(false, "override colour", "<b>[<color=#00FF00FF>Audio</color>]</b> a\nb\n", LogType.Warning)]
    public void ADebugChannelFormatsAndFiltersItsMessages(bool enabled, string call, string expected, LogType? type)
    {
        var channel = ScriptableObject.CreateInstance<DebugChannelSO>();
        // m_enableDebugMessages gates the instance Raise overloads, while the static OverrideRaise
        // calls log even with it off, as the last two cases show.
        Set(channel, "m_enableDebugMessages", enabled);
        // Red appears as the hex FF0000FF inside a channel message's tag; OverrideRaise without a
        // colour writes a bold tag with no color markup.
        Set(channel, "m_channelDisplayColor", Color.red);
        // A single-line message ends with a newline and a space ("hi\n "), while several lines
        // each end with a newline ("a\nb\n"). The object overload uses the object's type name,
        // DebugChannelSO, as its tag.
        switch (call)
        {
            case "plain": channel.Raise("hi"); break;
            case "lines": channel.Raise(new[] { "a", "b" }, DebugChannelSO.Severity.Error); break;
            case "tagged": channel.Raise("Audio", "hi", DebugChannelSO.Severity.Warning); break;
            case "object": channel.Raise(channel, "hi"); break;
            case "override": DebugChannelSO.OverrideRaise("Audio", "hi"); break;
            default: DebugChannelSO.OverrideRaise("Audio", new[] { "a", "b" }, Color.green, DebugChannelSO.Severity.Warning); break;
        }

        // When enabled or overridden, exactly one log entry is expected, matched on both text and
        // LogType.
        if (expected == null) Assert.Empty(logs);
        else Assert.Equal((expected, type.Value), Assert.Single(logs));
    }

    // ---------- Visual effects ----------

    [Fact]
    public void EffectsAnimateFrameByFrame()
    {
        Make("Main Camera", typeof(Camera)).tag = "MainCamera";
        var spinner = Make("Crystal", typeof(Spinner)).GetComponent<Spinner>();
        spinner.spinSpeeds = new Vector3(0, 90, 0);
        var bob = new GameObject("Orb");
        // Kept inactive while amplitude 2 and frequency PI are set, with the base height 3 already
        // in place, so the Bobber starts from those values.
        bob.SetActive(false);
        bob.transform.localPosition = new Vector3(0, 3, 0);
        Set(bob.AddComponent<Bobber>(), "amplitude", 2f);
        Set(bob.GetComponent<Bobber>(), "frequency", Mathf.PI);
        bob.SetActive(true);
        var water = Make("Water", typeof(MeshRenderer), typeof(TextureScroll));
        water.GetComponent<MeshRenderer>().sharedMaterial = Mat("Water", Color.blue);
        water.GetComponent<TextureScroll>().uvAnimationRate = new Vector2(0.5f, 0);
        var heat = Make("Heat", typeof(MeshRenderer));
        var haze = Mat("Haze", Color.white);
        haze.SetVector("_WaveAndDistance", new Vector4(0, 0, 1, 10));
        heat.GetComponent<MeshRenderer>().sharedMaterial = haze;
        heat.AddComponent<EltaViaMobileDistortion>();
        var sign = Make("Sign", typeof(FaceTowardCamera));
        // The camera is at the origin and the sign at (0, 0, 10), so facing away from the camera
        // means a forward of +Z.
        sign.transform.position = new Vector3(0, 0, 10);

        // Fifty frames make one second of game time, as the water offset of 0.5 at 0.5 per second
        // shows; the 90 degrees per second yaw then reads 270, a turn of minus 90.
        Frames(50);

        Assert.Equal(270, spinner.transform.localEulerAngles.y, 0.5);
        // The orb's height is its start height 3 plus amplitude 2 times sin(time times frequency
        // PI).
        Assert.Equal(3 + 2 * Mathf.Sin(Time.time * Mathf.PI), bob.transform.localPosition.y, 0.001);
        // The main texture offset is the rate times the elapsed time: 0.5 times 1 second.
        Assert.Equal(0.5, water.GetComponent<MeshRenderer>().materials[0].GetTextureOffset("_MainTex").x, 0.001);
        Vector4 wave = heat.GetComponent<MeshRenderer>().material.GetVector("_WaveAndDistance");
        // The haze's first two wave components end up opposite each other, with x positive.
        Assert.True(wave.x > 0 && Mathf.Approximately(wave.x, -wave.y));
        Assert.Equal(0, Vector3.Distance(Vector3.forward, sign.transform.forward), 0.001);
    }

    [Theory]
    [InlineData(0f, 0f, -90f, 10, 0f, 0f, 270f)]    // roll below 0 wraps round
    [InlineData(30f, 0f, 0f, 130, 30f, 0f, 0f)]     // pitch past 360 wraps round
    [InlineData(0f, -45f, 0f, 20, 0f, 90f, 0f)]     // yaw is turned the other way
    public void ASpinnerTurnsAtItsSpeedsInDegreesPerSecond(float x, float y, float z, int tenths, float ex, float ey, float ez)
    {
        var spinner = Make("Crystal", typeof(Spinner)).GetComponent<Spinner>();
        spinner.spinSpeeds = new Vector3(x, y, z);
        // With steps of 0.1 seconds, tenths 10 is one second. A roll of -90 wraps to 270, a pitch
        // of 30 for 13 seconds is 390 and wraps to 30, and a yaw of -45 for 2 seconds ends at +90
        // because yaw turns against its sign.
        Frames(tenths, 0.1f);
        Quaternion expected = Quaternion.Euler(ex, ey, ez);
        // Rotations are compared by Quaternion.Angle within one degree, so different Euler triples
        // that describe the same rotation still match.
        Assert.True(Quaternion.Angle(expected, spinner.transform.localRotation) < 1f);
    }

    [Fact]
    public void ARandomisedSpinnerScalesWithinItsVariation()
    {
        var go = new GameObject("Crystal");
        // Configured while inactive, so the randomisation at start-up sees sizeVariation 4 and
        // speedVariation 2.
        go.SetActive(false);
        var spinner = go.AddComponent<Spinner>();
        spinner.sizeVariation = 4;
        spinner.spinSpeeds = new Vector3(0, 10, 0);
        spinner.speedVariation = 2;
        go.SetActive(true);
        Frames(1);
        // With sizeVariation 4 the scale lands between 2 and 4, and with speedVariation 2 the y
        // speed of 10 stays between -20 and 20.
        Assert.InRange(go.transform.localScale.x, 2f, 4f);
        Assert.InRange(spinner.spinSpeeds.y, -20f, 20f);
    }

    [Fact]
    public void TextureScrollKeepsTimeWhileTheRendererIsOff()
    {
        var water = Make("Water", typeof(MeshRenderer), typeof(TextureScroll));
        water.GetComponent<MeshRenderer>().sharedMaterials = new[] { Mat("Bed", Color.gray), Mat("Water", Color.blue) };
        var scroll = water.GetComponent<TextureScroll>();
        // Index 1 selects the Water slot, and textureName makes the scroll move _Flow instead of
        // the main texture.
        scroll.materialIndex = 1;
        scroll.uvAnimationRate = new Vector2(0, 0.25f);
        scroll.textureName = "_Flow";
        Frames(1);
        water.GetComponent<MeshRenderer>().enabled = false;
        Frames(49);
        // While the renderer is off, the offset stays at one frame's worth: 0.25 times 0.02
        // seconds is 0.005.
        Assert.Equal(0.005, water.GetComponent<MeshRenderer>().materials[1].GetTextureOffset("_Flow").y, 0.0001);
        water.GetComponent<MeshRenderer>().enabled = true;
        Frames(50);
        // Once re-enabled, the offset reflects all 100 frames, 2 seconds at 0.25 per second, so
        // time kept counting while the renderer was off.
        Assert.Equal(0.5, water.GetComponent<MeshRenderer>().materials[1].GetTextureOffset("_Flow").y, 0.001);
    }

    [Theory]
    [InlineData("Builder Wand", true, false, true)]
    [InlineData("Builder Wand", false, true, false)]
    [InlineData("Untagged", false, true, true)]
    [InlineData("Untagged", true, false, false)]
    public void BuildWandsCycleTheirHueWhileActive(string tag, bool rendererOn, bool isActive, bool glows)
    {
        var wand = new GameObject("Wand", typeof(MeshRenderer));
        wand.SetActive(false);
        // Tag and renderer state are set while the wand is inactive, so the randomiser sees them
        // when it starts.
        wand.tag = tag;
        wand.GetComponent<MeshRenderer>().sharedMaterial = Mat("Glow", Color.black);
        wand.GetComponent<MeshRenderer>().enabled = rendererOn;
        var randomizer = wand.AddComponent<BuildWandRandomizer>();
        randomizer.display = Make("Screen", typeof(Image)).GetComponent<Image>();
        wand.SetActive(true);
        Frames(1);
        // isActive is static and is set after the first frame. In these cases, a Builder Wand
        // glows with its renderer on, and an untagged wand glows once isActive is true.
        BuildWandRandomizer.isActive = isActive;
        Frames(10);

        // 0.0025 of a turn per frame; the builder wand already glowed in the first frame.
        Color expected = glows ? Color.HSVToRGB(tag == "Builder Wand" ? 0.025f : 0.0225f, 1, 1, true) : default(Color);
        Near(expected, wand.GetComponent<MeshRenderer>().material.GetColor("_EmissionColor"));
        // When a wand does not glow, the emission stays at default(Color) and the display Image
        // keeps its white.
        Near(glows ? expected : Color.white, randomizer.display.color);
    }

    [Theory]
    [InlineData("ColorChangerMat", 2, true)]
    [InlineData("Plain", 2, false)]
    [InlineData("ColorChangerMat", 21, false)]
    public void AColorChangerTintsEachSlotThroughPropertyBlocks(string changerName, int slots, bool tinted)
    {
        var changerMat = Mat(changerName, Color.white);
        // Slot i starts as (i / 20, 0, 1), so slot 0 is (0, 0, 1), the colour expected in its
        // property block.
        var mats = Enumerable.Range(0, slots).Select(i => Mat("Slot" + i, new Color(i / 20f, 0, 1))).ToArray();
        // A slot already on the changer material keeps the colour its field holds.
        mats[1] = changerMat;
        var go = new GameObject("Crate", typeof(MeshRenderer));
        go.SetActive(false);
        var rend = go.GetComponent<MeshRenderer>();
        rend.sharedMaterials = mats;
        var changer = go.AddComponent<ColorChanger>();
        changer.colorChangeMat = changerMat;
        changer.color2 = Color.green;
        go.SetActive(true);

        // totalMats counts every slot, including in the 21-slot case that gets no tint.
        Assert.Equal(slots, changer.totalMats);
        // All slots are replaced by the changer material only when it is named ColorChangerMat and
        // there are no more than 20 slots; otherwise sharedMaterials stay as given.
        Assert.Equal(tinted, rend.sharedMaterials.All(m => m == changerMat));
        var block = new MaterialPropertyBlock();
        rend.GetPropertyBlock(block, 0);
        // A property block that was never set reads back (0, 0, 0, 0) for _Color.
        Assert.Equal(tinted ? new Color(0, 0, 1) : new Color(0, 0, 0, 0), block.GetColor("_Color"));
        if (tinted)
        {
            // totalColors keeps each slot's original colour, except slot 1, which was already on
            // the changer material and takes color2.
            Assert.Equal(new[] { new Color(0, 0, 1), Color.green }, changer.totalColors);
            rend.GetPropertyBlock(block, 1);
            Assert.Equal(Color.green, block.GetColor("_Color"));
        }
        // More than 20 slots log an error containing "too many materials"; 20 or fewer log none.
        Assert.Equal(slots > 20, logs.Any(l => l.type == LogType.Error && l.text.Contains("too many materials")));
    }

    [Theory]
    [InlineData(Rarity.Basic, 0)]
    [InlineData(Rarity.Normal, 1)]
    [InlineData(Rarity.Unique, 2)]
    [InlineData(Rarity.Super, 3)]
    [InlineData(Rarity.Extraordinary, 4)]
    [InlineData((Rarity)9, 0)]
    public void IconColorsFollowRarity(Rarity rarity, int slot)
    {
        var icons = ScriptableObject.CreateInstance<IconColors>();
        // Each rarity gets a distinct colour, so a wrong lookup cannot pass by matching.
        var colours = new[] { Color.gray, Color.green, Color.blue, Color.magenta, Color.yellow };
        (icons.BasicColor, icons.NormalColor, icons.UniqueColor, icons.SuperColor, icons.ExtraordinaryColor) =
            (colours[0], colours[1], colours[2], colours[3], colours[4]);
        // An undefined rarity, cast from 9, falls back to the Basic colour in slot 0.
        Assert.Equal(colours[slot], icons.GetRarityColor(rarity));
    }
}
