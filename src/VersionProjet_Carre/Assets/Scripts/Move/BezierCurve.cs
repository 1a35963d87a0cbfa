using UnityEngine;

// The curve of a hanging rope from start to end: a quadratic Bezier curve whose middle control point
// hangs below the middle of the span, deeper with the curve power (0: straight, 1: sags a quarter of the span).
public class BezierCurve
{
	private Vector3 start, middle, end;

	public BezierCurve(Vector3 start, Vector3 end, float curvePower)
	{
		this.start = start;
		this.end = end;
		middle = (start + end) * 0.5f + Vector3.down * (end - start).magnitude * curvePower * 0.5f;
	}

	public Vector3 Get(float t)
	{
		float u = 1 - t;
		return u * u * start + 2 * u * t * middle + t * t * end;
	}

	public Vector3 GetDir(float t)
	{
		return (2 * (1 - t) * (middle - start) + 2 * t * (end - middle)).normalized;
	}
}
