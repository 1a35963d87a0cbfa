// Stand-in for Rewired's ReInput (Rewired input system, not available here): reads the game's input configuration
// (AppContext.BaseDirectory/Input/InputConfig.json: actions and default maps), keeps the player, and each frame
// (Engine.EarlyUpdate) updates the player's actions and the InputMappers that are listening.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Rewired {
    public static class ReInput {
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();

        internal static readonly List<InputMapper> mappers = new List<InputMapper>();
        static Config config;
        static Player player;

        static ReInput() { Engine.EarlyUpdate += Update; }

        internal static Config Config {
            get {
                if (config == null) {
                    // Actions and default maps come from this file, not from an Input Manager in
                    // the scene as in Rewired.
                    string path = Path.Combine(AppContext.BaseDirectory, "Input", "InputConfig.json");
                    config = JsonSerializer.Deserialize<Config>(File.ReadAllText(path));
                    for (int i = 0; i < config.actions.Count; i++) config.ids[config.actions[i].name] = i;
                }
                return config;
            }
        }

        internal static int ActionId(string actionName) => Config.ids[actionName];

        internal static ControllerMap DefaultMap(ControllerType type) {
            var map = new ControllerMap { id = (int)type, controllerType = type };
            foreach (var e in Config.maps[type.ToString()]) {
                int sign = e.pole == "Negative" ? -1 : e.pole == "Positive" ? 1 : 0;
                bool isAxis = Controller.all[(int)type].elements.Find(x => x.name == e.element).axis != null;
                map.Add(map.NextId(), ActionId(e.action), e.element, !isAxis && sign < 0 ? Pole.Negative : Pole.Positive, isAxis ? sign : 0);
            }
            return map;
        }

        static void Update() {
            player?.Update();
            foreach (var m in mappers.ToArray()) m.Update();
        }

        // Stand-in only (from Input.Reset): back to the configuration's defaults, no mapper listening.
        internal static void Reset() { config = null; player = null; mappers.Clear(); }

        public class PlayerHelper {
            public Player GetPlayer(int playerId) => playerId == 0 ? (player ??= new Player()) : null;
        }

        public class MappingHelper {
            public InputAction GetAction(int actionId) => actionId >= 0 && actionId < Config.actions.Count ? Config.actions[actionId] : null;
        }
    }

    // The configuration file: actions (id = position in the list) and, per controller type, the default map entries.
    internal class Config {
        public List<InputAction> actions { get; set; }
        public Dictionary<string, List<Entry>> maps { get; set; }
        public Dictionary<string, int> ids = new Dictionary<string, int>();
        public class Entry { public string action { get; set; } public string element { get; set; } public string pole { get; set; } }
    }
}
