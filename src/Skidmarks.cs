using UnityEngine;

/// <summary>
/// Keeps the skid marks' sections in a ring of MaxMarks; each section is joined to the wheel's previous one.
/// </summary>
public class Skidmarks : MonoBehaviour {
	public const int MaxMarks = 1024;
	const float GroundOffset = 0.02f;

	struct MarkSection {
		public Vector3 Pos;
		public Vector3 Normal;
		public float Intensity;
		public int LastIndex;
	}

	MarkSection[] marks = new MarkSection[MaxMarks];
	int markIndex;
	int numMarks;

	/// <summary>
	/// Adds a section at the point, joined to section lastIndex (-1 starts a new mark), and returns its index.
	/// </summary>
	public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex)
	{
		marks[markIndex] = new MarkSection { Pos = pos + normal * GroundOffset, Normal = normal, Intensity = Mathf.Clamp01(intensity), LastIndex = lastIndex };
		int index = markIndex;
		markIndex = (markIndex + 1) % MaxMarks;
		numMarks = Mathf.Min(numMarks + 1, MaxMarks);
		return index;
	}
}
