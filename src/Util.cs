using System;
using System.Collections.Generic;
using UnityEngine;

public static class Util
{
	/// <summary>
	/// Paints every vertex of the renderer's mesh with one colour.
	/// </summary>
	public static void SetVertexColor(MeshRenderer renderer, Color color)
	{
		Mesh mesh = renderer.GetComponent<MeshFilter>().mesh;
		List<Color> colors = new List<Color>();
		for (int i = 0; i < mesh.vertices.Length; i++)
		{
			colors.Add(color);
		}
		mesh.SetColors(colors);
	}

	/// <summary>
	/// Keeps the first of the numbers that stand on the same cell.
	/// </summary>
	public static void RemoveDuplicates(List<Number> numbers)
	{
		for (int i = numbers.Count - 1; i >= 0; i--)
		{
			if (numbers.IndexOf(numbers[i]) < i)
				numbers.RemoveAt(i);
		}
	}

	public static Vector3 Berp2(Vector3 from, Vector3 to, float t)
	{
		return new Vector3(Mathfx.Berp2(from.x, to.x, t), Mathfx.Berp2(from.y, to.y, t), Mathfx.Berp2(from.z, to.z, t));
	}

	/// <summary>
	/// Cubic Hermite curve from p0 to p1 with tangents t0 and t1.
	/// </summary>
	public static Vector3 Hermite(Vector3 p0, Vector3 t0, Vector3 p1, Vector3 t1, float t)
	{
		float t2 = t * t;
		float t3 = t2 * t;
		return p0 * (2 * t3 - 3 * t2 + 1) + t0 * (t3 - 2 * t2 + t) + p1 * (-2 * t3 + 3 * t2) + t1 * (t3 - t2);
	}

	/// <summary>
	/// 90 seconds gives "01:30"; an hour or more adds the hours, "1:00:00".
	/// </summary>
	public static string GetFormattedTime(int seconds)
	{
		seconds = Mathf.Max(seconds, 0);
		TimeSpan span = TimeSpan.FromSeconds(seconds);
		if (span.TotalHours >= 1)
			return string.Format("{0}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
		return string.Format("{0:00}:{1:00}", span.Minutes, span.Seconds);
	}

	public static string GetFormattedRemainingTime(DateTime time)
	{
		return GetFormattedTime((int)time.Subtract(DateTime.Now).TotalSeconds);
	}

	/// <summary>
	/// Groups the digits in threes: 1234567 gives "1,234,567".
	/// </summary>
	public static string FormatCash(int value)
	{
		return value.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
	}
}
