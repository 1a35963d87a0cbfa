// Stand-in for Rewired.Data.UserDataStore_PlayerPrefs (Rewired input system, not available here): keeps player 0's
// controller maps in PlayerPrefs, one string per map ("id,actionId,element,pole,half" entries joined by ';'):
// Save writes them, Awake loads those saved.
using System;
using System.Linq;
using UnityEngine;

namespace Rewired.Data {
    public class UserDataStore_PlayerPrefs : MonoBehaviour {
        static string Key(ControllerMap map) => "Rewired.Player0." + map.controllerType + "Map";

        void Awake() {
            foreach (var map in ReInput.players.GetPlayer(0).maps) {
                if (!PlayerPrefs.HasKey(Key(map))) continue;
                map.elementMaps.Clear();
                foreach (string entry in PlayerPrefs.GetString(Key(map)).Split(';', StringSplitOptions.RemoveEmptyEntries)) {
                    string[] f = entry.Split(',');
                    map.Add(int.Parse(f[0]), int.Parse(f[1]), f[2], (Pole)int.Parse(f[3]), int.Parse(f[4]));
                }
            }
        }

        public void Save() {
            // Only player 0's maps are saved, unlike Rewired's store, which saves every player.
            foreach (var map in ReInput.players.GetPlayer(0).maps)
                PlayerPrefs.SetString(Key(map), string.Join(";", map.elementMaps.Select(a =>
                    $"{a.id},{a.actionId},{a.elementIdentifierName},{(int)a.axisContribution},{a.half}")));
            PlayerPrefs.Save();
        }
    }
}
