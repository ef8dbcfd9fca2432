/*
 * Empty marker component that adds no behaviour beyond MonoBehaviour.
 */
using UnityEngine;

public class IndicatorTag : MonoBehaviour
{}
