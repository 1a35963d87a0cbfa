// Stand-in for Rewired's controllers, actions and maps (Rewired input system, not available here): the controllers
// (keyboard, mouse, one gamepad) with their elements read from UnityEngine.Input, the game's actions, and the
// controller maps that bind actions to elements.
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using UnityEngine;

namespace Rewired {
    /// <summary>
    /// Controllers here are a fixed set of three, built once: the keyboard, the mouse and a single
    /// gamepad. Unlike Rewired, which has a Custom controller type and lists each joystick that is
    /// attached, there is no Custom type and no further joysticks. Each element reads
    /// UnityEngine.Input directly. A binding's value starts from its element's raw value, keeps
    /// only one half of an axis when half is set, and flips its sign for a negative pole.
    /// </summary>
    public enum ControllerType { Keyboard, Mouse, Joystick }
    public enum AxisRange { Full, Positive, Negative }
    public enum Pole { Positive, Negative }

    public class Controller {
        public ControllerType type { get; }
        internal readonly List<Element> elements = new List<Element>();
        internal Controller(ControllerType type) { this.type = type; }

        internal bool Active() => elements.Exists(e => e.Value() != 0f);

        // Keyboard: every KeyCode below the mouse buttons. Mouse and gamepad: element name -> Input axis or button.
        internal static readonly Controller[] all = Build();
        static Controller[] Build() {
            var c = new[] { new Controller(ControllerType.Keyboard), new Controller(ControllerType.Mouse), new Controller(ControllerType.Joystick) };
            foreach (KeyCode k in Enum.GetValues<KeyCode>())
                if (k > KeyCode.None && k < KeyCode.Mouse0) c[0].elements.Add(new Element { name = k.ToString(), key = k });
            foreach (var (name, axis) in new[] { ("Mouse Horizontal", "Mouse X"), ("Mouse Vertical", "Mouse Y"), ("Mouse Wheel", "Mouse ScrollWheel") })
                c[1].elements.Add(new Element { name = name, axis = axis });
            string[] mouseButtons = { "Left Mouse Button", "Right Mouse Button", "Middle Mouse Button", "Mouse Button 4", "Mouse Button 5" };
            for (int i = 0; i < mouseButtons.Length; i++) c[1].elements.Add(new Element { name = mouseButtons[i], key = KeyCode.Mouse0 + i });
            foreach (string axis in new[] { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Trigger", "Right Trigger" })
                c[2].elements.Add(new Element { name = axis, axis = axis });
            string[] padButtons = { "A", "B", "X", "Y", "Left Shoulder", "Right Shoulder", "Back", "Start", "Left Stick Button",
                "Right Stick Button", "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left" };
            for (int i = 0; i < padButtons.Length; i++) c[2].elements.Add(new Element { name = padButtons[i], key = KeyCode.JoystickButton0 + i });
            return c;
        }
    }

    internal class Element {
        internal string name, axis;
        internal KeyCode key;
        internal float Value() => axis != null ? Input.GetAxisRaw(axis) : Input.GetKey(key) ? 1f : 0f;
        internal bool Pressed() => axis != null ? Math.Abs(Input.GetAxisRaw(axis)) >= 0.5f : Input.GetKeyDown(key);
    }

    public class InputAction {
        [JsonInclude] internal string name { get; set; }
        [JsonInclude] public string positiveDescriptiveName { get; internal set; }
        [JsonInclude] public string negativeDescriptiveName { get; internal set; }
    }

    public class ControllerMap {
        public int id { get; internal set; }
        internal ControllerType controllerType;
        internal readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        public ActionElementMap GetElementMap(int elementMapId) => elementMaps.Find(a => a.id == elementMapId);

        internal ActionElementMap Add(int id, int actionId, string elementName, Pole contribution, int half) {
            var a = new ActionElementMap { id = id, actionId = actionId, controllerMap = this, axisContribution = contribution, half = half,
                element = Controller.all[(int)controllerType].elements.Find(e => e.name == elementName) };
            elementMaps.Add(a);
            return a;
        }

        internal int NextId() { int n = id * 1000; foreach (var a in elementMaps) n = Math.Max(n, a.id + 1); return n; }
    }

    public class ActionElementMap {
        public int id { get; internal set; }
        public int actionId { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public ControllerMap controllerMap { get; internal set; }
        public string elementIdentifierName => element.name;
        public KeyCode keyCode => controllerMap.controllerType == ControllerType.Keyboard ? element.key : KeyCode.None;
        internal Element element;
        internal int half; // for an axis element: 1 or -1 takes only that half of the axis, 0 the full axis

        internal float Value() {
            float v = element.Value();
            if (half != 0) v = Math.Max(0f, v * half);
            return axisContribution == Pole.Negative ? -v : v;
        }
    }
}
