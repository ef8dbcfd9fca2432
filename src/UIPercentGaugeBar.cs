/*
 * Draws a vertical percentage gauge. Values are clamped to 0..100+_maxOver. The normal bar covers
 * the part up to 100 and a second "over" bar covers the part beyond it. Both are scaled against
 * the same full size, so together they fill the background at the maximum value. The label shows
 * the formatted value, or a fixed text once the value passes 100.
 */
using UnityEngine;

public class UIPercentGaugeBar : UIControlBase
{
    public UISprite barBackground;
    public UISprite barForeground;
    public UISprite barForegroundOver;

    [SerializeField]
    private float _cachedValue;
    [SerializeField]
    private int _cachedFloatingPoint;
    [SerializeField]
    private string _measure = string.Empty;
    /// <summary>
    /// Headroom above 100 percent that the gauge can show, with the over bar drawing that excess.
    /// </summary>
    [SerializeField]
    private float _maxOver = 10;
    public UILabel valueLabel;

    public bool IsOutOfMemory { get; private set; }

    /// <summary>
    /// 100 + _maxOver, with a small positive floor so the divisions below never divide by zero or
    /// by a negative number.
    /// </summary>
    private float _FullSize
    {
        get
        {
            float size = 100 + _maxOver;
            return size > 0 ? size : 0.001f;
        }
    }

    /// <summary>
    /// With _maxOver 10, an input of 105 clamps to 105 and sets IsOutOfMemory. The foreground y
    /// scale becomes background y × 100/110 ≈ 0.91, and the over bar becomes 5/110 ≈ 0.045.
    /// </summary>
    public void SetPercentGauge(float percent)
    {
        // Inputs below 0 become 0, and inputs above 100 + _maxOver become that limit.
        _cachedValue = Mathf.Clamp(percent, 0, 100 + _maxOver);

        if (_cachedValue > 100)
        {
            this.valueLabel.text = "Out of***Memory"; 
            IsOutOfMemory = true;
        }
        else
        {
            // Builds a format such as "{0:f1}{1}". With 1 decimal and measure "%", a value of 50
            // shows as "50.0%".
            string floatingaPointString = "{0:f" + _cachedFloatingPoint + "}{1}";

            this.valueLabel.text = string.Format(floatingaPointString, _cachedValue, _measure);
            IsOutOfMemory = false;
        }

        // Only the y scale follows the value, so the bar grows along its height while the x and z
        // scales copy the background.
        this.barForeground.transform.localScale = new Vector3(this.barBackground.transform.localScale.x,
                                                        this.barBackground.transform.localScale.y * Mathf.Min(_cachedValue, 100) / this._FullSize,
                                                        this.barBackground.transform.localScale.z);

        // The excess above 100 is floored at 0, so at or below 100 the over bar has zero height.
        float barOverValue = _cachedValue - 100;
        barOverValue = barOverValue < 0 ? 0 : barOverValue;
        this.barForegroundOver.transform.localScale = new Vector3(this.barBackground.transform.localScale.x,
                                                        this.barBackground.transform.localScale.y * barOverValue / this._FullSize,
                                                        this.barBackground.transform.localScale.z);
    }

    protected override void OnAwake()
    {

    }

    protected override void OnStart()
    {

    }

    protected override void OnUpdate()
    {
        
    }

    protected override void OnLateUpdate()
    {

    }
}
