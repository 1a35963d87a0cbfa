using UnityEngine;

// A cubic Bezier curve from its start (p0) to its end (p3), with the start's handle (p1) and the end's handle (p2).
public class CubicBezierCurve
{
	private Vector3 p0, p1, p2, p3;

	public CubicBezierCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		this.p0 = p0;
		this.p1 = p1;
		this.p2 = p2;
		this.p3 = p3;
	}

	public Vector3 Get(float t)
	{
		float u = 1 - t;
		return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
	}

	public Vector3 GetDir(float t)
	{
		float u = 1 - t;
		return (3 * u * u * (p1 - p0) + 6 * u * t * (p2 - p1) + 3 * t * t * (p3 - p2)).normalized;
	}
}
