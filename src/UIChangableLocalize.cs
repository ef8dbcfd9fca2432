/*
 * A UILocalize that, with changeMonitoring on and the object active, calls Localize again in
 * LateUpdate whenever the label text differs from what the last Localize left there.
 */
using UnityEngine;

public class UIChangableLocalize : UILocalize
{
    public bool changeMonitoring;

    protected string _prevText;

    protected override void _ChangeKey(string text)
    {
        base._ChangeKey(text);

        // The key is updated after the base call.
        key = text;
    }

    protected void LateUpdate()
    {
        if (gameObject.activeInHierarchy && changeMonitoring && _prevText != label.text)
        {
            Localize();
        }
    }

    public override void Localize()
    {
        base.Localize();

        if (label != null)
        {
            _prevText = label.text;
        }
    }
}
