using UnityEngine;
using FluffyUnderware.Curvy;

/// <summary>
/// A solid road built along its spline. Scale sets the height of its cross-section.
/// </summary>
public class WakeGenerator : MonoBehaviour {
	public CurvySpline TrackSpline;
	public CurvyGenerator Generator;
	public Transform CrossSection;
	public int Scale = 1;

	public void SetScale()
	{
		CrossSection.localScale = new Vector3(CrossSection.localScale.x, Scale, CrossSection.localScale.z);
	}
}
