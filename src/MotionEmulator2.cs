using UnityEngine;

/// <summary>
/// Stands the robot model on its support points. While IsEnable holds, each frame after the joints
/// have moved, target is turned so that the support points (transforms: the feet markers) lie level,
/// and raised or lowered so that the lowest of them stays on the ground it stood on when the
/// emulation started. Turning IsEnable off puts target back in the pose it had.
/// </summary>
public class MotionEmulator2 : MonoBehaviour
{
	public Transform target;
	public Transform[] transforms;

	private bool _isEnable;
	private Vector3 _baseLocalPosition;
	private Quaternion _baseLocalRotation = Quaternion.identity;

	/// <summary>
	/// The support points the ground height was taken for; a new array takes it again.
	/// </summary>
	private Transform[] _groundTransforms;
	private float _groundHeight;

	public bool IsEnable
	{
		get
		{
			return _isEnable;
		}
		set
		{
			if (_isEnable == value)
				return;

			_isEnable = value;
			if (target == null)
				return;

			if (_isEnable)
			{
				_baseLocalPosition = target.localPosition;
				_baseLocalRotation = target.localRotation;
				_groundTransforms = null;
			}
			else
			{
				target.localPosition = _baseLocalPosition;
				target.localRotation = _baseLocalRotation;
			}
		}
	}

	void LateUpdate()
	{
		if (!_isEnable || target == null || transforms == null)
			return;

		// Every frame starts again from the pose target had, so the result depends only on the
		// current joint angles.
		target.localPosition = _baseLocalPosition;
		target.localRotation = _baseLocalRotation;

		int count = 0;
		for (int i = 0; i < transforms.Length; i++)
		{
			if (transforms[i] != null)
				count++;
		}
		if (count == 0)
			return;

		// Worked out in the space of target's parent, so moving the model's root moves its ground
		// with it.
		Transform space = target.parent;
		Vector3[] points = new Vector3[count];
		Vector3 center = Vector3.zero;
		count = 0;
		for (int i = 0; i < transforms.Length; i++)
		{
			if (transforms[i] == null)
				continue;

			points[count] = space != null ? space.InverseTransformPoint(transforms[i].position) : transforms[i].position;
			center += points[count];
			count++;
		}
		center /= count;

		if (_groundTransforms != transforms)
		{
			_groundTransforms = transforms;
			_groundHeight = _Lowest(points);
		}

		// Turn the support normal upright, about the centre of the support points.
		Vector3 normal = _SupportNormal(points, center);
		Vector3 axis = Vector3.Cross(normal, Vector3.up);
		if (axis.sqrMagnitude > 1e-10f)
		{
			float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(normal, Vector3.up), -1f, 1f)) * Mathf.Rad2Deg;
			Quaternion tilt = Quaternion.AngleAxis(angle, axis.normalized);

			target.localRotation = tilt * target.localRotation;
			target.localPosition = center + tilt * (target.localPosition - center);
			for (int i = 0; i < count; i++)
			{
				points[i] = center + tilt * (points[i] - center);
			}
		}

		target.localPosition += new Vector3(0f, _groundHeight - _Lowest(points), 0f);
	}

	private static float _Lowest(Vector3[] points)
	{
		float lowest = points[0].y;
		for (int i = 1; i < points.Length; i++)
		{
			if (points[i].y < lowest)
				lowest = points[i].y;
		}
		return lowest;
	}

	/// <summary>
	/// Three or more points spread over an area: the normal of the plane y = a*x + b*z + c fitted by
	/// least squares. Points along a line: the upward direction square to that line, so only the
	/// line is levelled. One point (or points straight above each other): up, nothing to level.
	/// </summary>
	private static Vector3 _SupportNormal(Vector3[] points, Vector3 center)
	{
		float sxx = 0f, sxz = 0f, szz = 0f, sxy = 0f, szy = 0f;
		for (int i = 0; i < points.Length; i++)
		{
			Vector3 d = points[i] - center;
			sxx += d.x * d.x;
			sxz += d.x * d.z;
			szz += d.z * d.z;
			sxy += d.x * d.y;
			szy += d.z * d.y;
		}

		float det = sxx * szz - sxz * sxz;
		float spread = sxx + szz;
		if (spread <= 1e-8f)
			return Vector3.up;

		if (det > 1e-6f * spread * spread)
		{
			float a = (sxy * szz - szy * sxz) / det;
			float b = (szy * sxx - sxy * sxz) / det;
			return new Vector3(-a, 1f, -b).normalized;
		}

		// The points lie along one line: take its direction from the two points farthest apart.
		Vector3 from = points[0];
		Vector3 to = points[0];
		float farthest = -1f;
		for (int i = 0; i < points.Length; i++)
		{
			for (int k = i + 1; k < points.Length; k++)
			{
				float distance = (points[k] - points[i]).sqrMagnitude;
				if (distance > farthest)
				{
					farthest = distance;
					from = points[i];
					to = points[k];
				}
			}
		}

		Vector3 line = (to - from).normalized;
		Vector3 normal = Vector3.up - line * Vector3.Dot(line, Vector3.up);
		if (normal.sqrMagnitude <= 1e-10f)
			return Vector3.up;
		return normal.normalized;
	}
}
