using UnityEngine;
using FluffyUnderware.Curvy;

/// <summary>
/// A hollow road (a tube) built along its spline. Scale sets the width of its cross-section.
/// </summary>
public class WakeGeneratorHollow : MonoBehaviour {
	public CurvySpline TrackSpline;
	public CurvyGenerator Generator;
	public Transform CrossSection;
	public int Scale = 1;

	public void SetScale()
	{
		CrossSection.localScale = new Vector3(Scale, CrossSection.localScale.y, CrossSection.localScale.z);
	}
}
