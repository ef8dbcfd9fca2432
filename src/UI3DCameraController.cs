/*
 * Orbits camera3D around a point height units above target, using spherical coordinates. radius
 * sets the distance, _polar the angle around the vertical axis and _elevation the angle above the
 * horizontal plane. Drag, scroll and height inputs change these values, and Refresh converts them
 * to a camera position and aims the camera at the target point. UpdateHeightSlider and
 * UpdateRadiusSlider set the slider values with callbacks suppressed.
 */
using UnityEngine;


public class UI3DCameraController : MonoBehaviour
{
	#region params
	public UISlider heightSlider;
	public UISlider distanceSlider;
	public Camera camera3D;
	public Transform target;
	public float height;
	public float maxHeight = 10f;
	public float dragSpeed = 1f;
	public float radius = 8f;
	public float radiusMin = 1f;
	public float radiusMax = 15f;
	private Vector3 _outputPos;
	public float boundraryOffset = 0.05f;
	private float _halfPI = Mathf.PI / 2;
	private float _polar = Mathf.PI / -2;
	/// <summary>
	/// Default elevation in radians, restored by ResetCameraPosition.
	/// </summary>
	private float _elevation = 0.5183628f;
	public bool halfOrFull;
	#endregion

	private bool _isHovered = false;
	private Vector3 _prevPos;
	
	protected Vector3 _TargetPosition
	{
		get
		{
			return target.position + Vector3.up * height;
		}
	}
	
	private bool _isForward = true;
	
	public void OnScroll(float mount)
	{
		if(mount != 0)
		{
			// The step is scaled by the midpoint of the radius range. With the defaults 1 and 15
			// that is 8, so a 0.1 scroll shortens the radius by 0.8 before clamping.
			radius -= mount * ((radiusMin + radiusMax) * 0.5f);
			radius = Mathf.Clamp(radius, radiusMin, radiusMax);
			UpdateRadiusSlider(radius);
		}
		
		Refresh();
	}
	
	public void OnDrag(Vector2 dragMount)
	{
		// At dragSpeed 1, 300 pixels of drag turn the camera one radian; the minus sign inverts
		// the drag direction.
		float polarMount = -dragMount.x / 300f * dragSpeed;
		float elevationMount = -dragMount.y / 300f * dragSpeed;
		
		_polar += polarMount;
		_elevation += elevationMount;
		
		// halfOrFull allows elevation below the horizon; otherwise the camera stays above it.
		// boundraryOffset keeps it short of straight up or down.
		if(halfOrFull)
			_elevation = Mathf.Clamp(_elevation, -_halfPI + boundraryOffset, _halfPI - boundraryOffset);
		else
			_elevation = Mathf.Clamp(_elevation, 0 + boundraryOffset, _halfPI - boundraryOffset);
			
		Refresh();
	}
	
	public void OnUpDownKey(float mount)
	{
		heightSlider.sliderValue += mount;
	}
	
	public void OnClickZoomIn()
	{
		OnScroll(0.01f);
	}
	
	public void OnClickZoomOut()
	{
		OnScroll(-0.01f);
	}
	
	public void OnClickCameraUp()
	{
		OnUpDownKey(0.01f);
	}
	
	public void OnClickCameraDown()
	{
		OnUpDownKey(-0.01f);
	}

	public void ChangeCameraHeight(float heightScale)
	{
		// Maps a 0..1 slider value to a height centered on zero, e.g. 0.75 with maxHeight 10 gives
		// 2.5.
		height = maxHeight * (heightScale - 0.5f);
		Refresh ();
	}
	
	public void ChangeCameraZoom(float zoomScale)
	{
		// Linear map from 0..1 onto radiusMin..radiusMax, e.g. 0.5 gives 8 with the defaults.
		radius = (radiusMax - radiusMin) * zoomScale + radiusMin;
		Refresh ();
	}
	
	public void UpdateRadiusSlider(float radius)
	{
		this.radius = radius;
		distanceSlider.ignoreCallback = true;
		// Inverse of the ChangeCameraZoom mapping.
		distanceSlider.sliderValue = (radius - radiusMin) / (radiusMax - radiusMin);
		distanceSlider.ignoreCallback = false;
	}
	
	public void UpdateHeightSlider(float height)
	{
		// Clamped to plus or minus half of maxHeight, which keeps the slider value within 0..1.
		if(height > maxHeight * 0.5f)
			height = maxHeight * 0.5f;
		
		if(height < maxHeight * -0.5f)
			height = maxHeight * -0.5f;
		
		
			
		this.height = height;
		
		heightSlider.ignoreCallback = true;
		heightSlider.sliderValue = (height + maxHeight * 0.5f) / maxHeight;
		heightSlider.ignoreCallback = false;
	}
	
	public void ResetCameraPosition()
	{
		_polar = Mathf.PI / -2;
		_elevation = 0.5183628f;
		Refresh();
	}
	
	public void Refresh()
	{
		SphericalToCartesian(radius, _polar, _elevation, out _outputPos);
		camera3D.transform.position = _outputPos + _TargetPosition;
		camera3D.transform.LookAt(_TargetPosition, _isForward ? Vector3.up : Vector3.down);
	}
	
 	// Y측정단위 라디안, Z측정 단위 라디안 
    public static void SphericalToCartesian(float radius, float polar, float elevation, out Vector3 outCart)
    {
        // a is the radius projected onto the horizontal plane; e.g. radius 8, elevation 0 and
        // polar -π/2 give (0, 0, -8).
        float a = radius * Mathf.Cos(elevation);
		
        outCart.x = a * Mathf.Cos(polar);
        outCart.y = radius * Mathf.Sin(elevation);
		outCart.z = a * Mathf.Sin(polar);
    }
 
    public static void CartesianToSpherical(Vector3 cartCoords, out float outRadius, out float outPolar, out float outElevation)
    {
		// Replacing a zero x avoids dividing by zero in the arctangent below.
		if (cartCoords.x == 0)
			cartCoords.x = float.Epsilon;
	    
		outRadius = Mathf.Sqrt((cartCoords.x*cartCoords.x) + (cartCoords.y*cartCoords.y) + (cartCoords.z*cartCoords.z));
		outPolar = Mathf.Atan(cartCoords.z/cartCoords.x);
	
		// Atan covers only -π/2..π/2, so points with negative x are shifted by π into the other
		// half-plane.
		if(cartCoords.x < 0)
			outPolar += Mathf.PI;
	
		outElevation = Mathf.Asin (cartCoords.y/outRadius);
    }
}
