/*
 * Sends mouse and touch input through InputDriver and Engine.Step, and checks which listeners
 * added with AddEventListener receive click, press, drag and hover events, in what order and with
 * what data. The constructor resets the engine and gives each test its own data folder. It also
 * builds an orthographic main camera at z = -10, so ScreenPointOf turns a world position into the
 * screen point where the pointer must go. Each test adds its listeners and steps one frame before
 * any input, moves or clicks the pointer, steps until the events are sent, and compares what the
 * listeners recorded. Dispose resets the engine again and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.game;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The game's events: a pointer given through the stand-in's input reaches, through the
    /// TouchHandler, the EventDispatcher listeners (gameObject.AddEventListener) of the object
    /// under it.
    /// </summary>
    public class EventTests : IDisposable
    {
        /// <summary>
        /// The test's own folder under the temporary path; Dispose deletes it with everything saved
        /// in it.
        /// </summary>
        private readonly string dataRoot;
        /// <summary>
        /// Used only to turn world positions into screen positions for the pointer.
        /// </summary>
        private readonly Camera camera;

        public EventTests()
        {
            Engine.Reset();
            dataRoot = Path.Combine(Path.GetTempPath(), "quatevia-events-" + Guid.NewGuid().ToString("N"));
            Engine.DataRoot = dataRoot;
            GameObject cameraObject = new GameObject("Main Camera");
            // The MainCamera tag is what makes the camera Camera.main.
            cameraObject.tag = "MainCamera";
            // Orthographic projection makes a point's screen x and y independent of its depth. So
            // a box at z = 2 and one at z = 0 project to the same pixel, and only the hit order
            // tells them apart.
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
        }

        /// <summary>
        /// Resets the engine before deleting the folder. Deletion is recursive, and it is skipped
        /// when the test never created the folder.
        /// </summary>
        public void Dispose()
        {
            Engine.Reset();
            if (Directory.Exists(dataRoot))
            {
                Directory.Delete(dataRoot, true);
            }
        }

        /// <summary>
        /// A 1x1x1 box collider at the world position, listened to once Start has run.
        /// </summary>
        private GameObject Box(string name, Vector3 position)
        {
            // With no size given, the BoxCollider gets the default unit cube centred on the
            // object.
            GameObject box = new GameObject(name);
            box.transform.position = position;
            box.AddComponent<BoxCollider>();
            return box;
        }

        /// <summary>
        /// Screen coordinates come back in pixels; z holds the distance from the camera, which the
        /// input ignores.
        /// </summary>
        private Vector3 ScreenPointOf(GameObject target)
        {
            return camera.WorldToScreenPoint(target.transform.position);
        }

        /// <summary>
        /// Three frames give the press, the release and the resulting click time to reach the
        /// listeners.
        /// </summary>
        private static void ClickMouseAt(Vector3 screenPosition)
        {
            InputDriver.SetMousePosition(screenPosition);
            InputDriver.ClickMouse(0);
            Engine.Step(3);
        }

        /// <summary>
        /// The cases are a mouse click on the box, a touch on the box, and a mouse click 200 pixels
        /// to the right, which lands off the unit box.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void AClickOnAnObjectRunsItsClickListener(bool touch, bool onObject)
        {
            GameObject box = Box("Box", Vector3.zero);
            List<MouseClickedEvent> clicks = new List<MouseClickedEvent>();
            // A new event holding the sender and position is recorded, so the checks read the
            // values seen at dispatch.
            box.AddEventListener<MouseClickedEvent>(e => clicks.Add(new MouseClickedEvent { sender = e.sender, position = e.position }));
            Engine.Step();

            // An offset of 200 pixels along x lies past the box's edge at this camera's size.
            Vector3 position = onObject ? ScreenPointOf(box) : ScreenPointOf(box) + new Vector3(200f, 0f, 0f);
            if (touch)
            {
                // The touch must pass through Began and Ended in separate frames, and the touches
                // are then cleared, so a whole tap ends before the checks.
                InputDriver.SetTouches(new UnityEngine.Touch { fingerId = 0, phase = TouchPhase.Began, position = position });
                Engine.Step();
                InputDriver.SetTouches(new UnityEngine.Touch { fingerId = 0, phase = TouchPhase.Ended, position = position });
                Engine.Step();
                InputDriver.SetTouches();
                Engine.Step();
            }
            else
            {
                ClickMouseAt(position);
            }

            if (onObject)
            {
                // Assert.Single also fails when the tap or click is sent twice.
                MouseClickedEvent click = Assert.Single(clicks);
                Assert.Same(box, click.sender);
                // The event's position is the screen point of the press, compared to three
                // decimals because the values are floats.
                Assert.Equal(position.x, click.position.x, 3);
                Assert.Equal(position.y, click.position.y, 3);
            }
            else
            {
                Assert.Empty(clicks);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AUIElementTakesTheClickBeforeTheWorld(bool uiListens)
        {
            // Here an EventSystem is needed for the canvas's GraphicRaycaster to find UI elements.
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            GameObject canvasObject = new GameObject("Canvas");
            canvasObject.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            canvasObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
            // A panel with default centre anchors and a 100 by 100 size covers the middle of the
            // screen, where the box at the origin also projects.
            GameObject panel = new GameObject("Panel");
            panel.AddComponent<RectTransform>();
            panel.transform.SetParent(canvasObject.transform, false);
            panel.AddComponent<UnityEngine.UI.Image>();
            ((RectTransform)panel.transform).sizeDelta = new Vector2(100f, 100f);
            // The box is placed at the origin so that it sits right behind the panel.
            GameObject box = Box("Box", Vector3.zero);
            List<string> clicked = new List<string>();
            box.AddEventListener<MouseClickedEvent>(e => clicked.Add(e.sender.name));
            if (uiListens)
            {
                panel.AddEventListener<MouseClickedEvent>(e => clicked.Add(e.sender.name));
            }
            Engine.Step();

            // A click at the centre of the screen hits both the panel and the box behind it.
            ClickMouseAt(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));

            // The panel takes the click even when it has no listener, so the box never gets it in
            // either case.
            Assert.Equal(uiListens ? new[] { "Panel" } : new string[0], clicked);
        }

        [Fact]
        public void TheFrontObjectTakesTheClick()
        {
            // Back is 2 units farther from the camera but on the same screen point as Front.
            GameObject back = Box("Back", new Vector3(0f, 0f, 2f));
            GameObject front = Box("Front", Vector3.zero);
            List<string> clicked = new List<string>();
            back.AddEventListener<MouseClickedEvent>(e => clicked.Add(e.sender.name));
            front.AddEventListener<MouseClickedEvent>(e => clicked.Add(e.sender.name));
            Engine.Step();

            ClickMouseAt(ScreenPointOf(front));

            // Only the nearer box gets the click, not both.
            Assert.Equal(new[] { "Front" }, clicked);
        }

        [Fact]
        public void A2DColliderTakesTheClickOnItsShapeTheLowestFirst()
        {
            // The 2D box has the default size of 1 by 1 at the origin, spanning x from -0.5 to
            // 0.5. The circle has the default radius of 0.5 at x = 0.6, spanning x from 0.1 to
            // 1.1. Front lies at z = 0, in front of Back at z = 1.
            GameObject front = new GameObject("Front");
            front.AddComponent<BoxCollider2D>();
            GameObject back = new GameObject("Back");
            back.transform.position = new Vector3(0.6f, 0f, 1f);
            back.AddComponent<CircleCollider2D>();
            List<string> clicked = new List<string>();
            front.AddEventListener<MouseClickedEvent>(e => clicked.Add(e.sender.name));
            back.AddEventListener<MouseClickedEvent>(e => clicked.Add(e.sender.name));
            Engine.Step();

            // Where both shapes are, where only the circle is, and in the corner of the circle's
            // bounds, outside it.
            ClickMouseAt(camera.WorldToScreenPoint(new Vector3(0.3f, 0f, 0f)));
            // At x = 0.9 only the circle is hit.
            ClickMouseAt(camera.WorldToScreenPoint(new Vector3(0.9f, 0f, 0f)));
            // The point (1, 0.4) lies about 0.566 from the circle's centre (0.6, 0), which is past
            // the radius of 0.5. It is still inside the circle's square bounds, so this click must
            // find nothing.
            ClickMouseAt(camera.WorldToScreenPoint(new Vector3(1f, 0.4f, 0f)));

            // The first click goes to Front, where both shapes overlap, the second to Back, and
            // the third to no one.
            Assert.Equal(new[] { "Front", "Back" }, clicked);
        }

        [Fact]
        public void ARemovedListenerNoLongerRuns()
        {
            GameObject box = Box("Box", Vector3.zero);
            List<string> ran = new List<string>();
            // Kept in a variable so that the same delegate can be handed to RemoveEventListener.
            GameEventListener<MouseClickedEvent> removed = e => ran.Add("removed");
            box.AddEventListener<MouseClickedEvent>(removed);
            box.AddEventListener<MouseClickedEvent>(e => ran.Add("kept"));
            Engine.Step();

            // The listener is removed after Start has run, so the other listener on the box still
            // gets the click.
            box.RemoveEventListener<MouseClickedEvent>(removed);
            ClickMouseAt(ScreenPointOf(box));

            Assert.Equal(new[] { "kept" }, ran);
        }

        [Fact]
        public void RemoveEventListenersRemovesOnlyThatType()
        {
            GameObject box = Box("Box", Vector3.zero);
            List<string> ran = new List<string>();
            box.AddEventListener<MouseClickedEvent>(e => ran.Add("click"));
            box.AddEventListener<MouseDownEvent>(e => ran.Add("down"));
            box.AddEventListener<MouseUpEvent>(e => ran.Add("up"));
            Engine.Step();

            // Only the click listeners are removed; the press and release listeners stay and still
            // run.
            box.RemoveEventListeners<MouseClickedEvent>();
            ClickMouseAt(ScreenPointOf(box));

            Assert.Equal(new[] { "down", "up" }, ran);
            // No click listener is left on the box.
            Assert.False(box.ExistsEventListener<MouseClickedEvent>());
            // Asking by the family type MouseEvent still finds the remaining press and release
            // listeners.
            Assert.True(box.ExistsEventListener<MouseEvent>());
        }

        [Theory]
        [InlineData("unclickable")]
        [InlineData("listeners disabled")]
        [InlineData("removed all")]
        [InlineData("input off")]
        public void AClickIsNotSentWhenTheObjectIsSwitchedOff(string how)
        {
            GameObject box = Box("Box", Vector3.zero);
            List<string> ran = new List<string>();
            box.AddEventListener<MouseClickedEvent>(e => ran.Add("click"));
            box.AddEventListener<MouseDownEvent>(e => ran.Add("down"));
            Engine.Step();

            // Each case switches the box off in a different way after its listeners are in place.
            switch (how)
            {
                case "unclickable":
                    box.SetClickable(false);
                    break;
                case "listeners disabled":
                    box.SetEventListenersEnabled(false);
                    break;
                case "removed all":
                    box.RemoveEventListeners();
                    break;
                case "input off":
                    // GInput.inputEnabled is static, so the finally block turns it back on even if
                    // the click throws; later tests would otherwise run with input off.
                    GInput.inputEnabled = false;
                    break;
            }
            try
            {
                ClickMouseAt(ScreenPointOf(box));
            }
            finally
            {
                GInput.inputEnabled = true;
            }

            // Only clicks rest on clickability; the press itself is still reported then.
            Assert.Equal(how == "unclickable" ? new[] { "down" } : new string[0], ran);
            // Only SetClickable(false) changes IsClickable; the other three ways leave the box
            // clickable.
            Assert.Equal(how != "unclickable", box.IsClickable());
        }

        [Fact]
        public void SetClickableSwitchesTheRegisteredComponentsWithTheClicks()
        {
            GameObject box = Box("Box", Vector3.zero);
            // A component registered on the box is enabled and disabled together with its
            // clickability.
            PulseAnimation highlighter = box.AddComponent<PulseAnimation>();
            box.RegisterClickableItemComponent(highlighter);

            box.SetClickable(false);
            Assert.False(highlighter.enabled);
            box.SetClickable(true);
            Assert.True(highlighter.enabled);
            Assert.True(box.IsClickable());
        }

        [Fact]
        public void ADestroyedObjectGetsNoMoreEvents()
        {
            GameObject box = Box("Box", Vector3.zero);
            int clicks = 0;
            box.AddEventListener<MouseClickedEvent>(e => clicks++);
            // The screen position is read before Destroy, while the box still exists.
            Engine.Step();
            Vector3 position = ScreenPointOf(box);

            // Destroy takes effect at the end of the frame, so a frame is stepped before the
            // click.
            UnityEngine.Object.Destroy(box);
            Engine.Step();
            ClickMouseAt(position);

            Assert.Equal(0, clicks);
        }

        [Fact]
        public void ADragPastTheThresholdIsADragNotAClick()
        {
            GameObject box = Box("Box", Vector3.zero);
            List<string> ran = new List<string>();
            Vector2 speed = Vector2.zero;
            box.AddEventListener<MouseClickedEvent>(e => ran.Add("click"));
            box.AddEventListener<MouseDragStartedEvent>(e => ran.Add("started"));
            box.AddEventListener<MouseDragUpdateEvent>(e => ran.Add("update"));
            box.AddEventListener<MouseDragEndedEvent>(e =>
            {
                ran.Add("ended");
                speed = e.dragSpeed;
            });
            Engine.Step();

            // The press, each move and the release are given separate frames, so every pointer
            // state is seen by the input handling.
            Vector3 start = ScreenPointOf(box);
            InputDriver.SetMousePosition(start);
            InputDriver.PressMouse(0);
            Engine.Step();
            InputDriver.SetMousePosition(start + new Vector3(5f, 0f, 0f));
            Engine.Step();
            Assert.Empty(ran); // still under the 10 pixel threshold
            // A move of 30 pixels from the start passes the threshold: the drag starts and one
            // update is sent.
            InputDriver.SetMousePosition(start + new Vector3(30f, 0f, 0f));
            Engine.Step();
            // Releasing the button ends the drag; two frames let the end event arrive.
            InputDriver.ReleaseMouse(0);
            Engine.Step(2);

            // A click must not follow the drag.
            Assert.Equal(new[] { "started", "update", "ended" }, ran);
            // The move was only to the right, so the drag speed is positive along x and exactly
            // zero along y.
            Assert.True(speed.x > 0f);
            Assert.Equal(0f, speed.y);
        }

        [Fact]
        public void EnterAndExitFollowThePointer()
        {
            GameObject box = Box("Box", Vector3.zero);
            List<string> ran = new List<string>();
            box.AddEventListener<MouseEnterEvent>(e => ran.Add("enter"));
            box.AddEventListener<MouseExitEvent>(e => ran.Add("exit"));
            Engine.Step();

            // Two frames after each move let the enter and exit events be sent.
            InputDriver.SetMousePosition(ScreenPointOf(box));
            Engine.Step(2);
            // Moving 200 pixels right leaves the box, so an exit follows the enter.
            InputDriver.SetMousePosition(ScreenPointOf(box) + new Vector3(200f, 0f, 0f));
            Engine.Step(2);

            Assert.Equal(new[] { "enter", "exit" }, ran);
        }

        [Fact]
        public void ListenersOfAllTypesOfAFamilyAreReachedByTheFamilyType()
        {
            GameObject box = Box("Box", Vector3.zero);
            List<string> ran = new List<string>();
            box.AddEventListener<MouseClickedEvent>(e => ran.Add("click"));
            box.AddEventListener<MouseDownEvent>(e => ran.Add("down"));
            Engine.Step();

            // Removing by the family type MouseEvent takes away both the click and the press
            // listeners.
            box.RemoveEventListeners<MouseEvent>();
            ClickMouseAt(ScreenPointOf(box));

            Assert.Empty(ran);
            // Nothing is left in the mouse family.
            Assert.False(box.ExistsEventListener<MouseEvent>());
        }

        [Fact]
        public void AnUnknownEventTypeIsRefused()
        {
            GameObject box = Box("Box", Vector3.zero);

            // BaseEvent is not a type of event that can be listened to, so AddEventListener throws
            // an Exception, and Assert.Throws wants exactly that type.
            Assert.Throws<Exception>(() => box.AddEventListener<BaseEvent>(e => { }));
        }

        [Fact]
        public void AUGUIButtonPressReachesItsListenersOnce()
        {
            // No frame is stepped: invoking onClick reaches the listeners directly.
            GameObject buttonObject = new GameObject("Button");
            UnityEngine.UI.Button button = buttonObject.AddComponent<UnityEngine.UI.Button>();
            int presses = 0;
            buttonObject.AddEventListener<UGUIButtonPressedEvent>(e => presses++);
            buttonObject.AddEventListener<UGUIButtonPressedEvent>(e => presses += 10);

            // Calls the button's own onClick, as a press of the button would.
            button.onClick.Invoke();

            // Each listener runs once, giving 1 + 10 = 11. A listener running twice would give 12
            // or 21.
            Assert.Equal(11, presses);
        }
    }
}
