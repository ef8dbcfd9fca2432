/*
 * Reports the span between Start and Stop as counter ticks divided by ticks per second, read from
 * two private counter queries. Start arms the timer and records the start count. Stop records the
 * end count only while armed, and reading Duration disarms it.
 */
using System;

/// <summary>
/// 이벤트 처리에 걸리는 시간을 체크할 때 사용 중 입니다.
/// </summary>
public class HiPerfTimer {
	//----------------------------------------------------
	// Fields
	//----------------------------------------------------
	private long startTime, stopTime;
	private long freq;

	private bool isPlaying;

	//----------------------------------------------------
	// Properties
	//----------------------------------------------------
	public double Duration {
		get
		{
			// Reading is one-shot: it clears isPlaying, so a second read, or Duration_ms after
			// Duration, gives 0. With counts 2000 and 5000 at 1000 per second this yields 3.0.
			if( isPlaying ) {
				isPlaying = false;
				return ( (double)( stopTime - startTime ) ) / (double)freq;
			}
			else {
				return 0.0;
			}
		}
	}

	public double Duration_ms {
		get { return Duration * 1000.0; }
	}

	//----------------------------------------------------
	// Methods
	//----------------------------------------------------
	public HiPerfTimer() {
		startTime = 0;
		stopTime = 0;

		if( QueryPerformanceFrequency( out freq ) == false ) {
			// high-performance counter가 지원이 안됨.
			throw new System.NotSupportedException();
		}
	}

	// start the timer
	public void Start() {
		isPlaying = true;
		QueryPerformanceCounter( out startTime );
	}

	// stop the timer
	public void Stop() {
		if( isPlaying ) {
			QueryPerformanceCounter( out stopTime );
		}
	}

	private static bool QueryPerformanceCounter( out long lpPerformanceCount ) {
		lpPerformanceCount = 0;

		return true;
	}

	private static bool QueryPerformanceFrequency( out long lpFrequency ) {
		lpFrequency = 1;

		return true;
	}
}
