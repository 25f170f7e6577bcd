// Stand-in for the FluffyUnderware.Curvy spline asset (a paid Unity asset that no registry serves): control points
// work for real; the generator's road mesh is a renderer's part and is not built.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
	/// <summary>A spline whose control points are its child objects, in order.</summary>
	public class CurvySpline : MonoBehaviour
	{
		public List<CurvySplineSegment> ControlPoints
		{
			get { return transform.Cast<Transform>().Select(t => t.GetComponent<CurvySplineSegment>()).Where(s => s).ToList(); }
		}

		public int ControlPointCount { get { return ControlPoints.Count; } }

		/// <summary>Appends a new control point after the last one, one step further along the same way.</summary>
		public CurvySplineSegment Add()
		{
			List<CurvySplineSegment> points = ControlPoints;
			GameObject point = new GameObject("CP" + points.Count.ToString("D4"));
			point.transform.SetParent(transform, false);
			if (points.Count > 0)
			{
				Vector3 last = points[points.Count - 1].transform.localPosition;
				Vector3 step = points.Count > 1 ? last - points[points.Count - 2].transform.localPosition : Vector3.forward;
				point.transform.localPosition = last + step;
			}
			CurvySplineSegment segment = point.AddComponent<CurvySplineSegment>();
			Refresh();
			return segment;
		}

		/// <summary>Recomputes the spline's length from its control points.</summary>
		public void Refresh()
		{
			List<CurvySplineSegment> points = ControlPoints;
			Length = 0;
			for (int i = 1; i < points.Count; i++) Length += Vector3.Distance(points[i - 1].transform.position, points[i].transform.position);
		}

		public float Length { get; private set; }
	}

	/// <summary>The component on each control point.</summary>
	public class CurvySplineSegment : MonoBehaviour
	{
		public bool OrientationAnchor;

		/// <summary>Takes the control point out of its spline.</summary>
		public void Delete()
		{
			CurvySpline spline = transform.parent ? transform.parent.GetComponent<CurvySpline>() : null;
			Object.DestroyImmediate(gameObject);
			if (spline) spline.Refresh();
		}
	}

	/// <summary>The generator that builds a road's mesh from its spline; nothing is drawn here.</summary>
	public class CurvyGenerator : MonoBehaviour
	{
		public CurvySpline Spline;
		public void Refresh(bool forceUpdate = false) { if (Spline) Spline.Refresh(); }
	}
}

namespace FluffyUnderware.Curvy.Controllers
{
	// Declared only: MapMaker imports it.
	internal static class ControllersNamespace { }
}
