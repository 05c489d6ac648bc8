using System.Collections.Generic;
using Prime31.GoKitLite;
using QuateVia.ingame.freestyleforming;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The game's tweens (the GoKitLite stand-in) run over the stand-in's frames: a component's
    /// tween moves over its time, ends on its end value and calls its completion handler.
    /// </summary>
    public class TweenTests
    {
        public TweenTests()
        {
            Engine.Reset();
            Engine.LogToConsole = false;
        }

        [Fact]
        public void TutorialSelectionMovesToItsTargetThenShowsThePointer()
        {
            var target = new GameObject("Target");
            target.transform.position = new Vector3(4f, 2f, 0f);
            var pointer = new GameObject("Pointer");
            pointer.SetActive(false);

            var go = new GameObject("Selection");
            // The object stays inactive until its target, move time and pointer are set, so it is
            // switched on only with its fields in place.
            go.SetActive(false);
            var selection = go.AddComponent<TutorialSelection>();
            selection.target = target.transform;
            selection.moveTime = 1f;
            selection.pointer = pointer;
            go.SetActive(true);

            Engine.RunFor(0.5f);
            Vector3 halfway = go.transform.position;
            Assert.InRange(halfway.x, 0.5f, 3.5f);
            Assert.False(pointer.activeSelf);

            // 0.5 plus 0.6 seconds passes the 1 second move time, so the tween has ended by the
            // next checks.
            Engine.RunFor(0.6f);
            Assert.Equal(4f, go.transform.position.x, 4);
            Assert.Equal(2f, go.transform.position.y, 4);
            Assert.True(pointer.activeSelf);
        }

        [Fact]
        public void HintWordBlinkReturnsToItsColourAndScale()
        {
            var go = new GameObject("Hint");
            var image = go.AddComponent<Image>();
            image.color = new Color(0.2f, 0.4f, 0.6f, 1f);
            var hint = go.AddComponent<HintWord>();
            hint.image = image;

            hint.AnimateBlink(Color.red);
            // The blink starts from the given colour and the pulse from 1.2 times the size.
            Assert.Equal(1f, image.color.r, 4);
            Assert.Equal(1.2f, go.transform.localScale.x, 4);

            // A quarter second in, the red has faded partway back, so r lies strictly between the
            // start value of 0.2 and 1.
            Engine.RunFor(0.25f);
            Assert.InRange(image.color.r, 0.21f, 0.99f);

            // After 0.6 seconds in all, colour and scale are back at their start values.
            Engine.RunFor(0.35f);
            Assert.Equal(0.2f, image.color.r, 4);
            Assert.Equal(0.4f, image.color.g, 4);
            Assert.Equal(0.6f, image.color.b, 4);
            Assert.Equal(1f, go.transform.localScale.x, 4);
        }

        [Fact]
        public void CoinStackerFadesTheTopCoinBeforeRemovingIt()
        {
            var prefab = new GameObject("Coin");
            prefab.AddComponent<SpriteRenderer>();
            var stacker = new GameObject("Stacker").AddComponent<CoinStacker>();
            stacker.coinPrefab = prefab;
            stacker.CoinCount = 4;

            // One stack of four; the fade takes the top coin (the last placed).
            Transform stack = stacker.transform.GetChild(0);
            GameObject top = stack.GetChild(stack.childCount - 1).gameObject;
            Material material = top.GetComponent<SpriteRenderer>().material;
            // White gives an alpha of 1 to fade from.
            material.SetColor("_Color", Color.white);

            stacker.StartCoroutine(stacker.FadeCoins(1, 0.5f));
            Engine.RunFor(0.25f);
            Assert.InRange(material.GetColor("_Color").a, 0.3f, 0.7f);
            // Unity's == reports a destroyed object as null, so this checks that the coin still
            // exists mid-fade.
            Assert.False(top == null);
            Assert.Equal(4, stacker.CoinCount);

            Engine.RunFor(0.4f);
            Assert.Equal(0f, material.GetColor("_Color").a, 4);
            // 0.65 seconds in all passes the 0.5 second fade, so the coin is destroyed and the
            // count drops from 4 to 3.
            Assert.True(top == null);
            Assert.Equal(3, stacker.CoinCount);
        }

        [Fact]
        public void ParallaxScrollerTweensItemsToTheirShareOfTheWay()
        {
            var go = new GameObject("Parallax");
            var scroller = go.AddComponent<ParallaxScroller>();
            scroller.items = new List<ParallaxScroller.ScrollingItem>();
            var item = new GameObject("Item").transform;
            scroller.AddItem(item, new Vector3(0f, 0f, 0f), new Vector3(10f, 20f, 0f));

            // This goes half the way over 1 second with no easing. At 0.5 seconds the item is a
            // quarter of the way along, so x is 0.25 times 10, which is 2.5.
            scroller.ProgressionTo(0.5f, 1f, GoKitLiteEasing.Linear.EaseNone);
            Engine.RunFor(0.5f);
            Assert.InRange(item.position.x, 2f, 3f);

            // A new progression stops the running tween and heads for the new place.
            scroller.ProgressionTo(1f, 1f, GoKitLiteEasing.Cubic.EaseInOut);
            Engine.RunFor(1.1f);
            Assert.Equal(10f, item.position.x, 4);
            Assert.Equal(20f, item.position.y, 4);
        }
    }
}
