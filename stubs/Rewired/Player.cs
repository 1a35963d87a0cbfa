// Stand-in for Rewired.Player (Rewired input system, not available here): the player's maps (defaults from the
// configuration), action values and button edges taken once a frame, and the last active controller.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired {
    public class Player {
        public ControllerHelper controllers { get; }
        internal readonly ControllerMap[] maps = new ControllerMap[3];
        readonly float[] values;
        bool[] down, wasDown;
        readonly bool[] active = new bool[3];
        Controller lastActive;

        internal Player() {
            controllers = new ControllerHelper(this);
            for (int t = 0; t < 3; t++) maps[t] = ReInput.DefaultMap((ControllerType)t);
            int n = ReInput.Config.actions.Count;
            values = new float[n]; down = new bool[n]; wasDown = new bool[n];
        }

        public bool GetButton(string actionName) => down[ReInput.ActionId(actionName)];
        public bool GetButtonDown(string actionName) { int i = ReInput.ActionId(actionName); return down[i] && !wasDown[i]; }
        public float GetAxis(string actionName) => values[ReInput.ActionId(actionName)];

        internal void Update() {
            (wasDown, down) = (down, wasDown);
            Array.Clear(down); Array.Clear(values);
            foreach (var map in maps)
                foreach (var a in map.elementMaps) {
                    float v = a.Value();
                    values[a.actionId] += v;
                    if (Math.Abs(v) >= 0.5f) down[a.actionId] = true;
                }
            // A controller that starts being used becomes the last active one.
            for (int t = 0; t < 3; t++) {
                bool now = Controller.all[t].Active();
                if (now && !active[t]) lastActive = Controller.all[t];
                active[t] = now;
            }
        }

        public class ControllerHelper {
            public MapHelper maps { get; }
            readonly Player player;
            internal ControllerHelper(Player player) { this.player = player; maps = new MapHelper(player); }

            public Controller GetLastActiveController() => player.lastActive;

            public class MapHelper {
                readonly Player player;
                internal MapHelper(Player player) { this.player = player; }

                public void LoadDefaultMaps(ControllerType controllerType) => player.maps[(int)controllerType] = ReInput.DefaultMap(controllerType);
                public ControllerMap GetMap(int mapId) => Array.Find(player.maps, m => m.id == mapId);

                /// <summary>
                /// skipDisabledMaps is ignored and only the player's single map of that controller
                /// type is searched, where Rewired skips disabled maps when asked and searches
                /// every map the player has for that type.
                /// </summary>
                public IEnumerable<ActionElementMap> ElementMapsWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps) {
                    int id = ReInput.ActionId(actionName);
                    return player.maps[(int)controllerType].elementMaps.Where(a => a.actionId == id).ToList();
                }

                public IEnumerable<ActionElementMap> ButtonMapsWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps) =>
                    ElementMapsWithAction(controllerType, actionName, skipDisabledMaps).Where(a => a.element.axis == null).ToList();
            }
        }
    }
}
