// Stand-in for the FluffyUnderware.Curvy spline asset (a paid Unity asset that no registry serves): control points
// work for real; the generator's road mesh is a renderer's part and is not built, only its collider.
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

	/// <summary>
	/// The generator that builds a road's mesh from its spline; nothing is drawn here, only the mesh's collider is
	/// built: a child "Create Mesh" with a box along each segment.
	/// </summary>
	public class CurvyGenerator : MonoBehaviour
	{
		public CurvySpline Spline;
		public void Refresh(bool forceUpdate = false)
		{
			if (!Spline) return;
			Spline.Refresh();
			Transform old = transform.Find("Create Mesh");
			if (old) Object.DestroyImmediate(old.gameObject);
			GameObject mesh = new GameObject("Create Mesh");
			mesh.transform.SetParent(transform, false);
			List<CurvySplineSegment> points = Spline.ControlPoints;
			for (int i = 1; i < points.Count; i++)
			{
				Vector3 from = points[i - 1].transform.position, to = points[i].transform.position;
				GameObject part = new GameObject("Mesh" + i.ToString("D4"));
				part.transform.SetParent(mesh.transform, false);
				part.transform.position = (from + to) * 0.5f;
				if (to != from) part.transform.rotation = Quaternion.LookRotation(to - from);
				part.AddComponent<BoxCollider>().size = new Vector3(4, 0.5f, Vector3.Distance(from, to));
			}
		}
	}
}

namespace FluffyUnderware.Curvy.Controllers
{
	// Declared only: MapMaker imports it.
	internal static class ControllersNamespace { }
}
