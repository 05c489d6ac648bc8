using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The components at the top of src: the pulse highlight, the object pool and the
    /// code numpad, through the frame loop of the stand-in.
    /// </summary>
    public class ComponentTests : IDisposable
    {
        private readonly string dataRoot;

        public ComponentTests()
        {
            Engine.Reset();
            dataRoot = Path.Combine(Path.GetTempPath(), "quatevia-components-" + Guid.NewGuid().ToString("N"));
            Engine.DataRoot = dataRoot;
        }

        public void Dispose()
        {
            Engine.Reset();
            if (Directory.Exists(dataRoot))
            {
                Directory.Delete(dataRoot, true);
            }
        }

        [Fact]
        public void PulseAnimationSwellsAndShrinksOverFramesAndPutsTheScaleBackWhenDisabled()
        {
            GameObject box = new GameObject("Box");
            box.transform.localScale = new Vector3(2f, 2f, 2f);
            PulseAnimation pulse = box.AddComponent<PulseAnimation>();

            // animSpeed 2: the scale peaks at 0.5 s (2 * 1.1) and is back at 1 s.
            Engine.RunFor(0.5f);
            Assert.InRange(box.transform.localScale.x, 2.15f, 2.2001f);
            Engine.RunFor(0.45f);
            Assert.InRange(box.transform.localScale.x, 2f, 2.03f);

            Engine.RunFor(0.2f);
            pulse.enabled = false;
            Assert.Equal(2f, box.transform.localScale.x);
        }

        [Fact]
        public void ObjectPoolSpawnsPooledCopiesAndTakesThemBackOnRecycle()
        {
            GameObject prefab = new GameObject("Coin");
            Transform parent = new GameObject("Board").transform;
            ObjectPool.CreatePool(prefab, 1);

            GameObject first = ObjectPool.Spawn(prefab, parent, new Vector3(1f, 2f, 0f));
            GameObject second = ObjectPool.Spawn(prefab, parent);
            Assert.NotSame(first, second);
            Assert.True(first.activeSelf);
            Assert.Same(parent, first.transform.parent);
            Assert.Equal(new Vector3(1f, 2f, 0f), first.transform.localPosition);
            Assert.Equal(2, ObjectPool.GetSpawned(prefab).Count);

            ObjectPool.RecycleAll(prefab);
            Assert.False(first.activeSelf);
            Assert.Empty(ObjectPool.GetSpawned(prefab));
            // A recycled copy is used again before a new one is made.
            GameObject again = ObjectPool.Spawn(prefab);
            Assert.True(again == first || again == second);

            // What the pool did not spawn is destroyed.
            GameObject stranger = new GameObject("Stranger");
            ObjectPool.Recycle(stranger);
            Engine.Step();
            Assert.True(stranger == null);
        }

        [Theory]
        [InlineData("123", 1, 1)]
        [InlineData("999", 0, 0)]
        public void NumpadFiresTheCodesEventOrRejectsAtTheLongestCodeAndResetsAfterOneRealSecond(string pressed, int correct, int resets)
        {
            NumpadScript numpad = Numpad(out int[] fired);
            Time.timeScale = 0f;

            foreach (char digit in pressed)
            {
                numpad.NumberPressed(digit - '0');
            }

            Text text = numpad.text;
            Button button = numpad.GetComponentInChildren<Button>();
            Assert.Equal(correct, fired[0]);
            Assert.False(button.interactable);
            Assert.Equal(correct == 1 ? new Color(0, 0.5f, 0) : new Color(0.5f, 0, 0), text.color);
            Assert.Equal(pressed, text.text);

            // The wait is in real time, so it ends while the game is paused.
            Engine.RunFor(1.1f);
            Assert.True(button.interactable);
            Assert.Equal(string.Empty, text.text);
            Assert.Equal(Color.black, text.color);
            Assert.Equal(resets, fired[1]);
        }

        /// <summary>
        /// A numpad as its prefab holds it (a NumbersPanel of buttons, a text, the codes "123" and "45"),
        /// instantiated as the game does, which gives it its serialized reset event.
        /// </summary>
        private static NumpadScript Numpad(out int[] fired)
        {
            GameObject prefab = new GameObject("Numpad");
            GameObject panel = new GameObject("NumbersPanel");
            panel.transform.SetParent(prefab.transform, false);
            for (int i = 0; i < 3; i++)
            {
                new GameObject("Button" + i).AddComponent<Button>().transform.SetParent(panel.transform, false);
            }
            GameObject textObject = new GameObject("Text");
            textObject.transform.SetParent(prefab.transform, false);
            NumpadScript script = prefab.AddComponent<NumpadScript>();
            script.text = textObject.AddComponent<Text>();
            script.codes = new[]
            {
                new NumpadScript.CodeEntry { code = "123", codeCorrectEvent = new NumpadScript.CodeCorrectEvent() },
                new NumpadScript.CodeEntry { code = "45", codeCorrectEvent = new NumpadScript.CodeCorrectEvent() },
            };
            prefab.SetActive(false);

            GameObject copy = UnityEngine.Object.Instantiate(prefab);
            NumpadScript numpad = copy.GetComponent<NumpadScript>();
            int[] counts = new int[2];
            numpad.codes[0].codeCorrectEvent.AddListener(() => counts[0]++);
            // The reset event is a private serialized field: the prefab's inspector would hook it up.
            UnityEngine.Events.UnityEvent reset = (UnityEngine.Events.UnityEvent)typeof(NumpadScript)
                .GetField("codeResetEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(numpad);
            reset.AddListener(() => counts[1]++);
            copy.SetActive(true);
            fired = counts;
            return numpad;
        }
    }
}
