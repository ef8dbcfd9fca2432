/*
 * Holds up to three MotionObject skeletons (main, initial, offset) built from one shared joint
 * list, and derives a starting camera height and radius from the main model. Initialize builds
 * main on every platform, but builds initial and offset only on computers, so elsewhere those stay
 * null unless assigned directly. ClearAll clears and drops whichever exist.
 * CalculateCameraDistance reads main.Base, so it needs an Initialize call first.
 */
using System.Xml;
using UnityEngine;

public class MotionObjectGroup
{
#region Constructors
	public	MotionObjectGroup()
	{
	}
#endregion
	
	// main, initial, offset.
#region Fields
	public MotionObject				main;
	public MotionObject				initial;
	public MotionObject				offset;
	
	private	float			_cameraHeight;
	private	float			_cameraRadius;
#endregion
	
#region Properties
	public float	CameraHeight
	{
		get{return _cameraHeight;}
	}
	
	public float	CameraRadius
	{
		get{return _cameraRadius;}
	}
#endregion	
	
#region Methods
	public void	ClearAll()
	{
		if (main != null)
		{
			main.Clear();
			main = null;
		}
		
		if (initial != null)
		{
			initial.Clear();
			initial = null;
		}
		
		if (offset != null)
		{
			offset.Clear();
			offset = null;
		}
	}

	/// <summary>
	/// Each MotionObject constructor gets the same joints list by ref and may clear, extend,
	/// reorder or edit it, so later objects see the list as left by earlier ones.
	/// </summary>
	public void	Initialize(MotionRobotDesign design, ref System.Collections.Generic.List<Motion2.Joint> joints)
	{
		main = new MotionObject(design, ref joints);
		
		if (PlatformPluginsManager.IsComputer)
		{
			initial = new MotionObject(design, ref joints);
			offset = new MotionObject(design, ref joints);
		}
	}

	public void	Initialize(XmlElement skeleton, ref System.Collections.Generic.List<Motion2.Joint> joints)
	{
		main = new MotionObject(skeleton, ref joints);
		
		if (PlatformPluginsManager.IsComputer)
		{
			initial = new MotionObject(skeleton, ref joints);
			offset = new MotionObject(skeleton, ref joints);
		}
	}
	
	// camera 처음 시작 위치 결정을 위해서, 0, 0, 0에서 로봇 전체 폭을 계산.
	// camera를 옆보기 시점으로 볼때 로봇이 잘리지 않도록 깊이를 계산 하는데 사용됨. 
	public void	CalculateCameraDistance()
	{
		// When main was built from a null design, Base is null: height stays 0 and depth drops to
		// the floor of 6.
		GameObject	pivot = main.Base;
	
		float		cameraHeight = 0;
		float		depth = 0;
		
		if (pivot != null)
		{
			// The box starts at the root position, so it always contains the model origin; each
			// CtrlTable's world position then widens it.
			UnityEngine.Vector3		min = pivot.transform.position;
			UnityEngine.Vector3		max = pivot.transform.position;
			
			CtrlTable[]		ctrlTables = pivot.GetComponentsInChildren<CtrlTable>();
		
			foreach (CtrlTable ct in ctrlTables)
			{
				// min
				if (ct.CachedTransform.position.x < min.x)
					min.x= ct.CachedTransform.position.x;
			
				if (ct.CachedTransform.position.y < min.y)
					min.y = ct.CachedTransform.position.y;
			
				if (ct.CachedTransform.position.z < min.z)
					min.z = ct.CachedTransform.position.z;
				
				// max
				if (ct.CachedTransform.position.x > max.x)
					max.x = ct.CachedTransform.position.x;
			
				if (ct.CachedTransform.position.y > max.y)
					max.y = ct.CachedTransform.position.y;
			
				if (ct.CachedTransform.position.z > max.z)
					max.z = ct.CachedTransform.position.z;
			}
			
			const float	RESIZING = 5f;
				
			// Example: min.y = -120 gives (1 - 0.5) * -5 = -2.5; min.y = 0 gives -5.
			cameraHeight = (1f - (min.y / -240f)) * -RESIZING;
			// Largest box edge plus 100, over 32: edges 60, 150 and 80 give (150 + 100) / 32 ≈
			// 7.8.
			depth = (UnityEngine.Mathf.Max(new float[]{max.x - min.x,
					max.y - min.y, max.z - min.z}) + 100) / 32;
		}
		
		// Any largest edge under 92 lands on this floor of 6.
		if (depth < 6f)
			depth = 6f;
		
		// 모바일로 빌드하면 캠 홀드 위치 수정. 수정하지 않으면 모바일에서 검은 화면만 나오는 버그 발생.
		if (PlatformPluginsManager.IsMobile)
		{
			// On mobile the height is raised by 0.5 and the radius cut to 80%, e.g. a depth of 6
			// gives 4.8.
			_cameraHeight = cameraHeight + 0.5f;
			_cameraRadius = depth * 0.8f;
		}
		else
		{
			_cameraRadius = depth;
			_cameraHeight = cameraHeight;
		}
	}
#endregion
}
