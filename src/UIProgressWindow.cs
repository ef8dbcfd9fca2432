/*
 * Spins one or two images while the window is open. Awake hooks onOpen and onClose to a flag and
 * starts one coroutine that, while the flag is set, rotates each spinner every frame. Open closes
 * an already open window before opening it again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIProgressWindow : Window
{
    #region 필드변수
    public UILabel contentLabel;
    public GameObject spinner;
    public GameObject spinner2;

    private Transform _spinnerTransfrom;
    private Transform _spinnerTransfrom2;
    private bool _isSpinning;
    #endregion

    #region 인스펙터의 데이터
    /// <summary>
    /// Degrees added per frame, not per second, so 5 at 60 frames per second turns 300 degrees per
    /// second; the negative default makes the second spinner turn the other way.
    /// </summary>
    public float speed = 5.0f;
    public float speed2 = -5.0f;
    #endregion

    #region 초기화
    protected override void Awake()
    {
        base.Awake();

        _spinnerTransfrom = spinner.transform;
        // spinner is required, while spinner2 may be left empty and is then never rotated.
        if(spinner2 != null)
            _spinnerTransfrom2 = spinner2.transform;
        onOpen += _StartProgress;
        onClose += _StopProgress;
        StartCoroutine(_Spin());
    }

    public override void Open()
    {
        if(IsOpened)
            Close();

        // Initialize.
        base.Open();
    }
    #endregion

    #region 이벤트 처리
    private void _StartProgress()
    {
        _isSpinning = true;
    }

    private void _StopProgress()
    {
        _isSpinning = false;
    }
    #endregion

    #region 코루틴
    private IEnumerator _Spin()
    {
        if(!Application.isPlaying)
            yield break;

        while(true)
        {
            if(_isSpinning)
            {
                _spinnerTransfrom.localEulerAngles += Vector3.back * speed;

                if(_spinnerTransfrom2 != null)
                {
                    _spinnerTransfrom2.localEulerAngles += Vector3.back * speed2;
                }
            }

            yield return null;
        }
    }
    #endregion
}
