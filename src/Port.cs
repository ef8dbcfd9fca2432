/*
 * Describes connectors: Pin holds a signal type with voltage and current limits, and Port groups
 * pins with a mesh, normal and selected materials, a snap point and the owning part that Part.Load
 * sets.
 */
using UnityEngine;

[ System.Serializable ]
public class Pin {
	
	public enum Type {
		VCC,GND,
		ADC,
		IN, OUT,
		M_plus, M_minus,
		D_plus,D_minus, DATA,
		RX, TX,
		NC
	}
	public float minVoltage;
	public float maxVoltage = 5.0F;
	public float maxCurrent = 1.0F;

	public Type type;
}

[ RequireComponent( typeof( MeshRenderer ) ) ]
public class Port : CachedComponentBase {
	public string key;
	public string name;
	[SerializeField]
	public Pin [] pins;
	
	public Mesh mesh;
	public Material normalMaterial;
	public Material selectMaterial;
	
	public GameObject snapPoint;
	[ HideInInspector ]
	public GameObject owner;
	
}
