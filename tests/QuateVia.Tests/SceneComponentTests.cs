/*
 * Tests scene components by building their objects in code, setting private serialized fields
 * through reflection as the inspector would, and running frames with Engine.Step so Start and
 * Update run. Each test instance resets the engine, with the game's own Resources folder as
 * resource root and a new temporary folder as data root. Dispose resets the engine again and
 * deletes that folder. The asserts read the resulting hierarchy, transforms, texts and component
 * flags, some right after a call and some after the frames it needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using QuateVia.ui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The scene components (text with images, the EULA form, timers, backgrounds, scales and bones,
    /// particles, the modal object, pulses) do what their Start and handlers say.
    /// </summary>
    public class SceneComponentTests : IDisposable
    {
        private readonly string dataRoot;

        public SceneComponentTests()
        {
            Engine.ResourcesRoot = GameResources();
            Engine.Reset();
            // A GUID per instance gives each test its own data folder, which Dispose deletes with
            // everything in it.
            dataRoot = Path.Combine(Path.GetTempPath(), "quatevia-scene-" + Guid.NewGuid().ToString("N"));
            Engine.DataRoot = dataRoot;
        }

        /// <summary>
        /// The game's Resources folder, QuateVia/Resources beside the solution.
        /// </summary>
        private static string GameResources()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binaries' folder until one holds QuateVia.sln. If none does,
            // dir ends as null and dir.FullName below throws NullReferenceException.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "QuateVia.sln")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "QuateVia", "Resources");
        }

        public void Dispose()
        {
            Engine.Reset();
            if (Directory.Exists(dataRoot))
            {
                Directory.Delete(dataRoot, true);
            }
        }

        /// <summary>
        /// Sets a serialized field as the inspector does.
        /// </summary>
        private static void SetField(object target, string name, object value)
        {
            // Searches the instance fields, public and private, of the object's runtime type.
            // Private fields declared in a base class are not found: GetField then returns null
            // and SetValue throws.
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static Sprite MakeSprite(string name, int width)
        {
            // The texture is width pixels wide and 10 high, at 1 pixel per unit, so the sprite is
            // width units wide; the background test relies on this.
            Sprite sprite = Sprite.Create(new Texture2D(width, 10), new Rect(0f, 0f, width, 10f), new Vector2(0.5f, 0.5f), 1f);
            sprite.name = name;
            return sprite;
        }

        private static List<string> PiecesOf(Transform row)
        {
            List<string> pieces = new List<string>();
            for (int i = 0; i < row.childCount; i++)
            {
                Transform piece = row.GetChild(i);
                TMP_Text text = piece.GetComponent<TMP_Text>();
                // Each child of a row is either a text piece, recorded by its text, or an image,
                // recorded as "img:" plus its sprite's name.
                pieces.Add(text != null ? text.text : "img:" + piece.GetComponent<Image>().sprite.name);
            }
            return pieces;
        }

        [Fact]
        public void TextWithImagesLaysOutRowsOfWordsAndSprites()
        {
            GameObject root = new GameObject("Text");
            GameObject rowModel = new GameObject("RowModel");
            rowModel.transform.SetParent(root.transform, false);
            rowModel.AddComponent<Image>().enabled = false;
            rowModel.AddComponent<FlowLayoutGroup>().Spacing = 10f;
            GameObject textModel = new GameObject("TextModel");
            textModel.AddComponent<TextMeshProUGUI>().fontSize = 20f;
            GameObject spriteModel = new GameObject("SpriteModel");
            spriteModel.AddComponent<Image>();
            spriteModel.AddComponent<LayoutElement>();
            SpriteCollection sprites = ScriptableObject.CreateInstance<SpriteCollection>();
            sprites.sprites = new List<Sprite> { MakeSprite("cat", 10) };

            TextWithImages layout = root.AddComponent<TextWithImages>();
            SetField(layout, "rowLayout", root.transform);
            SetField(layout, "rowModel", rowModel);
            SetField(layout, "textModel", textModel);
            SetField(layout, "spriteModel", spriteModel);
            layout.spriteCollection = sprites;
            layout.wordSpacingMul = 2f;
            // Three lines: a sentence with {cat} inside a word, an empty line, and a line in
            // parentheses with {dog}.
            layout.text = "Hello a{cat}s\n\n(Big {dog})";
            Engine.Step();

            // The row model stays as child 0, switched off, and each of the three lines adds one
            // row after it.
            Assert.Equal(4, root.transform.childCount);
            Assert.False(rowModel.activeSelf);
            Transform first = root.transform.GetChild(1);
            Assert.Equal("Row1", first.name);
            // {cat} splits "a{cat}s" into the text "a", the sprite and the text "s".
            Assert.Equal(new[] { "Hello", "a", "img:cat", "s" }, PiecesOf(first));
            // wordSpacingMul 2 doubles the model's spacing of 10 to 20.
            Assert.Equal(20f, first.GetComponent<FlowLayoutGroup>().Spacing);
            // The empty line still makes a row, with no pieces in it.
            Assert.Empty(PiecesOf(root.transform.GetChild(2)));
            Transform highlighted = root.transform.GetChild(3);
            // A sprite that the collection lacks comes from Resources (here the stand-in's placeholder).
            Assert.Equal(new[] { "Big", "img:dog" }, PiecesOf(highlighted));
            // The parenthesised line's row shows its image, and its text and sprite are sized
            // differently from the plain ones: font 22 against the model's 20, and a sprite width
            // of 150.
            Assert.True(highlighted.GetComponent<Image>().enabled);
            Assert.Equal(22f, highlighted.GetChild(0).GetComponent<TMP_Text>().fontSize, 3);
            Assert.Equal(150f, highlighted.GetChild(1).GetComponent<LayoutElement>().preferredWidth);

            // A new text replaces the rows.
            layout.LayoutText("One");
            // LayoutText removes the old rows, so only the model and one new row remain.
            Assert.Equal(2, root.transform.childCount);
            Assert.Equal(new[] { "One" }, PiecesOf(root.transform.GetChild(1)));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EULAFormShowsTheVersionAndKeepsTheAnswer(bool accept)
        {
            // The LaunchConfig supplies the game name and version that replace <VERSION_INFO> when
            // the form starts.
            LaunchConfig.Instance = new LaunchConfig(GameID.Ekapeli_Alku);
            TextMeshProUGUI text = new GameObject("EULA text").AddComponent<TextMeshProUGUI>();
            text.text = "Licence of <VERSION_INFO>.";
            EULAForm form = new GameObject("EULA").AddComponent<EULAForm>();
            SetField(form, "eulaText", text);
            List<string> answers = new List<string>();
            form.onEulaAccepted.AddListener(() => answers.Add("accepted"));
            form.onEulaDeclined.AddListener(() => answers.Add("declined"));
            Engine.Step();

            Assert.Equal("Licence of Ekapeli-Alku 1.0.", text.text);
            // Before any answer the EULA counts as not accepted.
            Assert.False(EULAForm.IsEULAAccepted);

            if (accept)
            {
                form.AcceptEULA();
            }
            else
            {
                form.DeclineEULA();
            }
            // Exactly one listener runs, the one matching the answer.
            Assert.Equal(new[] { accept ? "accepted" : "declined" }, answers);
            // The answer is in the saved prefs, read again after a restart.
            Engine.Reset();
            Assert.Equal(accept, EULAForm.IsEULAAccepted);
        }

        [Fact]
        public void RunningTimerCountsOnlyWhileStarted()
        {
            GameObject timerObject = new GameObject("Timer");
            TextMeshProUGUI text = timerObject.AddComponent<TextMeshProUGUI>();
            RunningTimer timer = timerObject.AddComponent<RunningTimer>();
            SetField(timer, "timerText", text);
            // With the custom delta, each frame would add 62.25 seconds, but the first three
            // frames add nothing because the timer has not been started.
            timer.useCustomDeltaTime = true;
            timer.CustomDeltaTime = 62.25f;
            Engine.Step(3);
            Assert.Equal("00:00.00", text.text);

            timer.StartTimer();
            Engine.Step(2);
            // Two frames: 2 × 62.25 = 124.5 seconds, shown as minutes, seconds and hundredths,
            // 02:04.50.
            Assert.Equal("02:04.50", text.text);

            timer.StopTimer();
            Engine.Step(2);
            // After StopTimer, more frames leave the time unchanged.
            Assert.Equal("02:04.50", text.text);

            timer.ResetTimer();
            // ResetTimer rewrites the text at once, without a frame.
            Assert.Equal("00:00.00", text.text);
        }

        [Fact]
        public void SegmentedBackgroundMovesEachSegmentToTheCopyNearestTheCamera()
        {
            GameObject cameraObject = new GameObject("Background Camera");
            Camera camera = cameraObject.AddComponent<Camera>();
            List<Transform> segments = new List<Transform>();
            // Widths 10 and 6 at 1 unit per pixel make segments 10 and 6 units wide, both at y 2
            // and z 1.
            foreach (int width in new[] { 10, 6 })
            {
                GameObject segment = new GameObject("Segment" + width);
                segment.transform.position = new Vector3(0f, 2f, 1f);
                segment.AddComponent<SpriteRenderer>().sprite = MakeSprite("segment", width);
                segments.Add(segment.transform);
            }
            SegmentedBackground background = new GameObject("Background").AddComponent<SegmentedBackground>();
            SetField(background, "m_backgroundSegments", segments);
            background.backgroundCamera = camera;
            // The first Step runs Start while the camera is still at the origin; the second runs
            // after the camera moves to x 30.
            Engine.Step();

            cameraObject.transform.position = new Vector3(30f, 0f, 0f);
            Engine.Step();

            // The strip is 16 wide; centres 5 and 13 have copies at 21/37 and 29/45.
            Assert.Equal(new Vector3(37f, 2f, 1f), segments[0].position);
            Assert.Equal(new Vector3(29f, 2f, 1f), segments[1].position);
        }

        [Fact]
        public void AbsoluteScaleUndoesTheParentsScale()
        {
            GameObject parent = new GameObject("Parent");
            parent.transform.localScale = new Vector3(2f, 4f, 1f);
            GameObject child = new GameObject("Child");
            child.transform.SetParent(parent.transform, false);
            child.AddComponent<AbsoluteScale>().absoluteScale = new Vector3(1f, 2f, 3f);
            Engine.Step();

            // Parent scale (2, 4, 1) is undone: the child's local scale must become (0.5, 0.5, 3)
            // for its lossyScale to be (1, 2, 3).
            Assert.Equal(new Vector3(1f, 2f, 3f), child.transform.lossyScale);
        }

        [Fact]
        public void ReparentIntoChildAndScaleBonesFindTheirBoneByName()
        {
            GameObject avatar = new GameObject("Avatar");
            GameObject arm = new GameObject("Arm");
            arm.transform.SetParent(avatar.transform, false);
            GameObject hand = new GameObject("RightHand");
            hand.transform.SetParent(arm.transform, false);
            // The hand is inactive, yet both components still find it.
            hand.SetActive(false);

            GameObject hat = new GameObject("Hat");
            ReparentIntoChild reparent = hat.AddComponent<ReparentIntoChild>();
            reparent.targetTransform = avatar.transform;
            reparent.childTransformName = "RightHand";
            ScaleBones scaleBones = avatar.AddComponent<ScaleBones>();
            scaleBones.root = avatar.transform;
            // The bone name is lower case while the object is named RightHand; the assert on its
            // scale shows the match ignores case.
            scaleBones.boneScales = new[] { new ScaleBones.BoneScale { bone = "righthand", scale = new Vector3(2f, 1f, 1f) } };
            Engine.Step();

            // The hat ends up under the hand, a grandchild of the avatar, so the search goes below
            // direct children.
            Assert.Same(hand.transform, hat.transform.parent);
            Assert.Equal(new Vector3(2f, 1f, 1f), hand.transform.localScale);
        }

        [Fact]
        public void SortingLayerOverrideAndIgnoreCtrlCharactersSetTheirComponent()
        {
            GameObject spine = new GameObject("Spine");
            GameObject child = new GameObject("Mesh");
            child.transform.SetParent(spine.transform, false);
            MeshRenderer renderer = child.AddComponent<MeshRenderer>();
            SortingLayerOverride sorting = spine.AddComponent<SortingLayerOverride>();
            sorting.Layer = SortingLayerOverride.SortingLayer.Effects;
            sorting.Order = 7;

            TextMeshProUGUI text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            IgnoreCtrlCharacters ignore = text.gameObject.AddComponent<IgnoreCtrlCharacters>();
            ignore.parseCtrlCharacters = false;

            // No Step runs before these asserts: setting Layer and Order reaches the renderer on
            // the child at once, and setting parseCtrlCharacters reaches the text at once.
            Assert.Equal("Effects", renderer.sortingLayerName);
            Assert.Equal(7, renderer.sortingOrder);
            Assert.False(text.parseCtrlCharacters);
        }

        [Fact]
        public void ClickedOutsideGuiDestroyGoesOnAClickOutsideOnly()
        {
            GameObject popup = new GameObject("Popup");
            ClickedOutsideGuiDestroy outside = popup.AddComponent<ClickedOutsideGuiDestroy>();
            Engine.Step();

            // OnPointerEnter marks the pointer as over the popup, so the click that follows does
            // not count as outside.
            outside.OnPointerEnter(null);
            InputDriver.ClickMouse(0);
            Engine.Step(3);
            Assert.True(popup != null);

            outside.OnPointerExit(null);
            InputDriver.ClickMouse(0);
            Engine.Step(3);
            // After OnPointerExit a click destroys the popup; Unity's == operator reports a
            // destroyed object as null.
            Assert.True(popup == null);
        }

        [Fact]
        public void ManagedParticleSystemsFollowTheManagersSpeed()
        {
            new GameObject("Particles").AddComponent<ParticleSystemManager>();
            GameObject effect = new GameObject("Effect");
            ParticleSystem system = effect.AddComponent<ParticleSystem>();
            effect.AddComponent<ManagedParticleSystem>();

            // The manager sets the speed on the particle system that carries
            // ManagedParticleSystem.
            ParticleSystemManager.Instance.SetSimulationSpeed(0.5f);
            Assert.Equal(0.5f, system.main.simulationSpeed);

            UnityEngine.Object.Destroy(effect);
            Engine.Step();
            GameObject other = new GameObject("Other");
            ParticleSystem unmanaged = other.AddComponent<ParticleSystem>();
            ParticleSystemManager.Instance.SetSimulationSpeed(2f);
            // After the managed effect is destroyed, a new speed still applies without error, and
            // a system without ManagedParticleSystem keeps its default speed of 1.
            Assert.Equal(1f, unmanaged.main.simulationSpeed);
        }

        [Fact]
        public void AModalObjectSwitchesOffTheRaycastersAndInputUntilItEnds()
        {
            GameObject holder = new GameObject("uGUI Holder");
            GraphicRaycaster raycaster = holder.AddComponent<GraphicRaycaster>();
            // ResetStacks clears modal state left by other tests. The finally block does the same
            // and turns input back on, even if an assert fails.
            GUIHandler.ResetStacks();
            GUIHandler.RegisterRaycaster(raycaster);
            GameObject first = new GameObject("Dialog");
            GameObject second = new GameObject("Confirm");
            try
            {
                GUIHandler.BeginModalObject(first);
                GUIHandler.BeginModalObject(second);
                Assert.False(raycaster.enabled);
                Assert.False(GInput.inputEnabled);
                Assert.Same(second, GUIHandler.CurrentModalObject);

                // Modal objects nest: ending the top one leaves the raycaster off while the first
                // is still open, and only ending that one restores both the raycaster and input.
                GUIHandler.EndModalObject(second);
                Assert.False(raycaster.enabled);
                GUIHandler.EndModalObject(first);
                Assert.True(raycaster.enabled);
                Assert.True(GInput.inputEnabled);
                Assert.False(GUIHandler.HasModalObject);
            }
            finally
            {
                GInput.inputEnabled = true;
                GUIHandler.ResetStacks();
            }
        }

        [Fact]
        public void PulseMoveSwingsAndReturnsToItsRestPosition()
        {
            GameObject arrow = new GameObject("Arrow");
            arrow.transform.localPosition = new Vector3(1f, 0f, 0f);
            PulseMove pulse = arrow.AddComponent<PulseMove>();
            pulse.moveMax = new Vector3(0f, 1f, 0f);
            // Five frames of pulsing move the arrow up from its rest height of 0.
            Engine.Step(5);
            Assert.True(arrow.transform.localPosition.y > 0f);

            pulse.enabled = false;
            // Disabling the component puts the arrow back at its rest position (1, 0, 0) at once,
            // with no frame run.
            Assert.Equal(new Vector3(1f, 0f, 0f), arrow.transform.localPosition);
        }
    }
}
