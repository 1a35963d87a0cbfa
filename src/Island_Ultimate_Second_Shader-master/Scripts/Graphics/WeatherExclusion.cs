/*
 * Marks a unit cube, shaped by this object's transform, where the weather effect is excluded.
 * Enabling adds it to WeatherImageEffect's shared list, which draws it into the exclusion map with
 * this smoothness, and disabling removes it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WeatherExclusion : MonoBehaviour {

    [Range(0f, 1f)]
    public float smoothness = 0.5f;

    public void OnEnable() {
        WeatherImageEffect.AddExclusion(this);
    }

    public void OnDisable() {
        WeatherImageEffect.RemoveExclusion(this);
    }

    public void OnDrawGizmosSelected() {
        DrawGizmo(true);
    }

    void DrawGizmo(bool selected) {
        Color c = new Color(0, 0.7f, 1f, 1);

        c.a = selected ? 0.3f : 0.1f;
        Gizmos.color = c;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(Vector3.zero, Vector3.one);

        c.a = selected ? 0.5f : 0.2f;
        Gizmos.color = c;
        Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
    }
}
