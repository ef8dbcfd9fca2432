/*
 * Measures the real time elapsed between calls to UpdateRealTimeDelta, independent of
 * Time.timeScale.
 */
using UnityEngine;

public class RealDeltaTime : MonoBehaviour
{
    // 지난 프레임 이후로 경과된 누적 시간
    private float _timeStart;
    private bool _timeStarted;
    private float _actual;
    private float _timeDelta;

    protected virtual void Awake()
    {
        _timeStarted = false;
        _timeStart = Time.realtimeSinceStartup;
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    protected virtual void LateUpdate()
    {
    }

    /// <summary>
    /// The first call only starts the clock and returns 0. Later calls round the accumulated time
    /// to whole milliseconds and carry the remainder: 0.0164 s returns 0.016 and keeps 0.0004 for
    /// the next call. Results above 1 are clamped to 1, and the excess is not carried.
    /// </summary>
    public float UpdateRealTimeDelta()
    {
        if (_timeStarted)
        {
            float temptime = Time.realtimeSinceStartup;
            float realelapsedtime = temptime - _timeStart;
            _actual += Mathf.Max(0f, realelapsedtime);
            _timeDelta = 0.001f * Mathf.Round(_actual * 1000f);
            _actual -= _timeDelta;

            if (_timeDelta > 1f)
            {
                _timeDelta = 1f;
            }
            _timeStart = temptime;
        }
        else
        {
            _timeStarted = true;
            _timeStart = Time.realtimeSinceStartup;
            _timeDelta = 0f;
        }

        return _timeDelta;
    }
}
