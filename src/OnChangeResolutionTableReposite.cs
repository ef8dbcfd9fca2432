/*
 * After a resolution change, has the required UITable lay out its children again.
 */
using UnityEngine;

[RequireComponent(typeof(UITable))]
public class OnChangeResolutionTableReposite : OnChangeResolutionBase
{
    #region method
    protected override void _Reposition()
    {
        GetComponent<UITable>().Reposition();
    }
    #endregion
}
