/*
 * Identifies a memorial by its zone and its position rounded to whole units, so saved entries and
 * live entries can be matched.
 */
using System;
using UnityEngine;

[Serializable]
public class MemorialData {

    // Frame
    public int id_X;
    public int id_Y;
    public int id_Z;
    // Zone
    public ScenePty.Zone zone;


    public MemorialData(Vector3 position, ScenePty.Zone zone) {

        // Example: (1.4, 2.6, 3.5) becomes (1, 3, 4), and IsEqual compares only these integers and
        // the zone.
        id_X = Mathf.RoundToInt(position.x);
        id_Y = Mathf.RoundToInt(position.y);
        id_Z = Mathf.RoundToInt(position.z);

        this.zone = zone;
    }

    public bool IsEqual(MemorialData memorialData) {
        return (memorialData.zone == zone && memorialData.id_X == id_X && memorialData.id_Y == id_Y && memorialData.id_Z == id_Z);
    }
}
