/*
 * Stores settings as a list of name and value pairs, searched linearly with a case-sensitive match
 * on name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SettingsSlot {

    [SerializeField]
    private List<SettingsElmt> settingsElmts;

    public SettingsSlot() {
        settingsElmts = new List<SettingsElmt>();
    }

    /// <summary>
    /// Overwrites the first matching entry or appends a new one, so each name appears only once.
    /// </summary>
    public void Set(string name, object value) {
        for (int i = 0; i < settingsElmts.Count; i++) {
            if (settingsElmts[i].name.Equals(name)) {
                settingsElmts[i].value = value;
                return;
            }
        }

        // if not found, create it
        settingsElmts.Add(new SettingsElmt(name, value));
    }

    /// <summary>
    /// A missing name and a stored null both return null.
    /// </summary>
    public object Get(string name) {
        for (int i = 0; i < settingsElmts.Count; i++) {
            if (settingsElmts[i].name.Equals(name)) {
                return settingsElmts[i].value;
            }
        }

        // not found
        return null;
    }

    [Serializable]
    public class SettingsElmt {
        public string name;
        /// <summary>
        /// When the file is read back, each value's type must pass SaveSystem's binder, or the
        /// whole settings file fails to load.
        /// </summary>
        public object value;

        public SettingsElmt(string name, object value) {
            this.name = name;
            this.value = value;
        }
    }
}
