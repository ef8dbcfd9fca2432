/*
 * Plays motion pages and flows on the timeline and flow diagram in response to the play, stop and
 * exit buttons. In auto-sync mode each request goes through main's R* calls, which call back into
 * the matching _*3D method, sometimes after a pose-synchronizing delay; otherwise the _*3D method
 * runs at once. A flow plays as a chain: _FlowProcessRelay starts one unit's main page through
 * _PlayPage and stores _onEndPage and _onExitPage, which _PageProcess runs when the page reaches
 * its last frame. _PageProcess moves the cursor from elapsed time while _IsPlaying holds, and the
 * shared _stop and _exit flags decide how it ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using DarkLauncher;

public class MotionPlayer : MonoBehaviour {
	/// <summary>
	/// True only while _DelayAndStartAsync is waiting on main.SynchronizeMainPose.
	/// </summary>
	public bool IsSynchronizingPose { get; private set; }
	/// <summary>
	/// _PageProcess treats neither toggle being checked as paused and freezes the cursor.
	/// </summary>
	public bool IsPressedPlayButton { get { return playPageButton.IsChecked || playFlowButton.IsChecked; } }
	public bool IsPressedPlayFlowButton {
		get { return playFlowButton.IsChecked; }
		set { playFlowButton.IsChecked = value; }
	}
	public bool IsPressedPlayPageButton {
		get { return playPageButton.IsChecked; }
		set { playPageButton.IsChecked = value; }
	}
	
	public MotionModelController model;
	public GUIMain main;
	public UIFlowDiagram diagram;
	public UITimeline timeline;
	
	public UIToggleButton playFlowButton;
	public UICommonButton stopFlowButton;
	public UICommonButton exitFlowButton;
	public UIToggleButton playPageButton;
	public UICommonButton stopPageButton;
	
	/// <summary>
	/// These windows are opened while a flow or page plays and closed on stop or pause, covering
	/// the matching editor.
	/// </summary>
	public Window[] flowBlockingWindows; 
	public Window[] timelineBlockingWindows;
	
	/// <summary>
	/// Seconds per timeline frame; _PageProcess reads it once per page run.
	/// </summary>
	protected float _SecondPerFrame { get { return main.pageWindow.SecondPerFrame; } }
	/// <summary>
	/// Set when a _PageProcess coroutine is launched and cleared by _StopPage3D; while it is true,
	/// _PlayPage launches nothing, so only one page runs at a time.
	/// </summary>
	protected bool _IsPlaying { get; set; }
	
	/// <summary>
	/// _exit and _stop are only acted on when _PageProcess reaches the last frame, so an exit or
	/// stop lets the current pass finish.
	/// </summary>
	private bool _exit;
	private bool _stop;
	
	private float _pagePauseTime;
	
	/// <summary>
	/// Flow callbacks set by _FlowProcessRelay: _onExitPage runs when a page ends with _exit set,
	/// _onEndPage when its last loop ends; _PlayPage3D clears both for single-page play.
	/// </summary>
	private System.Action _onExitPage;
	private System.Action _onEndPage;
	
	public System.Action onPlayPage;
	public System.Action onPlayFlow;
	public System.Action onStopPage;
	public System.Action onStopFlow;
	public System.Action onPausePage;
	public System.Action onPauseFlow;
	public System.Action onPlayNextFlowUnit;
	
	/// <summary>
	/// Measure total flow time from _StartTimeChecker to _StopTimeChecker: windowsTimer on Windows,
	/// osxTimer holding Time.time on macOS.
	/// </summary>
	DateTime _expectedStartTime;
	double _startTime;
	HiPerfTimer windowsTimer;
	float osxTimer;
	
	/// <summary>
	/// Frame of the last step of the running page, or -1 for a page with no steps.
	/// </summary>
	int lastFrame;
	
	void Awake() {
		// The timer is created only on Windows, the only platform where _StartTimeChecker uses it.
		if (PlatformPluginsManager.IsWindows) {
			if (windowsTimer == null) {
				windowsTimer = new HiPerfTimer();
			}
		}
	}
	
	void Start() {
		RegisterEvent();
		
		// These stay disabled until the onPlay handlers from RegisterEvent enable them.
		stopFlowButton.IsEnabled = false;
		exitFlowButton.IsEnabled = false;
		stopPageButton.IsEnabled = false;
	}
	
	#region flow control
	public void PlayFlow(Motion2.Flow flow) {
		// In auto-sync mode the page list first shows the first unit's main page; after the delay
		// coroutine, the play button is disabled and remote playback is requested with _PlayFlow3D
		// as its callback.
		if (main.IsAutoSyncMode) {
			var func = new System.Action(() => {
				playFlowButton.IsEnabled = false;
				main.RPlayFlow(flow, _PlayFlow3D);
			});
			
			// set to main motion
			if (flow.unitList.Count > 0) {
				SetPage(flow.unitList[0].main);
			}
			
			StartCoroutine(_DelayAndStartAsync(1.5f, func));
		} else {
			_PlayFlow3D(flow);
		}
		
	}
	
	/// <summary>
	/// If a page is already playing, as on resume after a pause, the relay is skipped and only the
	/// handlers and timer run; if the relay started nothing (toggle unchecked), it returns quietly.
	/// </summary>
	void _PlayFlow3D(Motion2.Flow flow) {
		_stop = false;
		_exit = false;

		if (!_IsPlaying)
			_FlowProcessRelay(flow, 0, Time.timeSinceLevelLoad);
		if (!_IsPlaying)
			return;

		
		if (onPlayFlow != null) {
			onPlayFlow();
		}
		
		_StartTimeChecker();
	}
	
	/// <summary>
	/// Clearing both flags keeps a paused flow from ending; _IsPlaying stays set, so _PageProcess
	/// stays alive and shifts _startTime to freeze the cursor.
	/// </summary>
	void _PauseFlow3D() {
		_stop = false;
		_exit = false;

		_PausePage3D();

		
		if (onPauseFlow != null) {
			onPauseFlow();
		}
	}
	
	public void StopFlow() {
		if (main.IsAutoSyncMode) {
			main.RStopFlow(_StopFlow3D);
		} else {
			_StopFlow3D();
		}
	}
	/// <summary>
	/// _stop makes the running page end at its last frame; when no play toggle is checked (paused),
	/// the page is stopped right away.
	/// </summary>
	void _StopFlow3D() {
		_stop = true;
		if (!IsPressedPlayButton) {
			_StopPage3D();
		}
	}
	
	public void ExitFlow() {
		if (main.IsAutoSyncMode) {
			main.RExitFlow(_ExitFlow3D);
		} else {
			_ExitFlow3D();
		}
	}
	
	/// <summary>
	/// Sets _exit once; a second call while the exit is pending does nothing until _PageProcess
	/// consumes it at the last frame.
	/// </summary>
	void _ExitFlow3D() {
		if (!_exit) {
			_stop = false;
			_exit = true;
		}
	}
	
	IEnumerator _DelayAndStartAsync(float waitTime, System.Action action) {
		// The setting is read once, so the title and the pose-sync step agree even if the checkbox
		// changes meanwhile.
		bool isStartPoseSync = main.settingsWindow.synchronizingStartPose.IsChecked;
		main.progressWindow.titleText.text = isStartPoseSync ? "Synchronizing Pose...":"Waiting...";
		main.progressWindow.Open();
		
		timeline.ResetCursor();
		
		// Waits for any running auto-synchronization to finish before syncing the pose or
		// starting.
		while (GUIMain.IsAutoSynchronizing) {
			yield return null;
		}
		
		if (isStartPoseSync) {
			IsSynchronizingPose = true;
			yield return StartCoroutine(main.SynchronizeMainPose(waitTime));
			IsSynchronizingPose = false;
		} else {
			yield return null;
		}
		
		main.progressWindow.Close();
		action();
	}
	
	#endregion
	
	#region page control
	
	public void PlayPage(Motion2.Page page) {
		// In auto-sync mode the delay and pose sync run only when the cursor is off frame 0; from
		// frame 0 remote playback is requested at once.
		if (main.IsAutoSyncMode) {
			var func = new System.Action(() => {
				playPageButton.IsEnabled = false;
				main.RPlayPage(page, _PlayPage3D);
			});
			
			if (timeline.CursorFrame != 0)
				StartCoroutine(_DelayAndStartAsync(1.5f, func));
			else
				func();
		} else {
			_PlayPage3D(page);
		}
	}
	
	/// <summary>
	/// Clearing the flow callbacks makes a single page end on its own without chaining; it plays at
	/// speed 1 for one loop.
	/// </summary>
	void _PlayPage3D(Motion2.Page page) {
		_exit = false;
		_onExitPage = null;
		_onEndPage = null;

		
		if (onPlayPage != null) {
			onPlayPage();
		}

		_PlayPage(page, Time.timeSinceLevelLoad, 1f, 1);
	}
	
	void _PlayPage(Motion2.Page page, double startLoadTime, float playSpeed, int loop) {
		// The auto-sync button is locked during playback only when the commander and model are
		// both ready; _StopPage3D and _PausePage3D unlock it under the same condition.
		if (main.CommanderIsReady&&model.IsReady) {
			main.poseWindow.autoSyncModeButton.IsEnabled = false;
		}
		
		// If a page is already running, the call only affects the auto-sync button, and the
		// running page and its start time are kept.
		if (!_IsPlaying) {
			_startTime = startLoadTime;
			_IsPlaying = true;
			StartCoroutine(_PageProcess(page, playSpeed, loop));
		}
	}
	
	public void StopPage() {
		if (main.IsAutoSyncMode) {
			// In auto-sync mode only _stop is set once the remote stop is acknowledged, so the
			// page halts at its last frame through _PageProcess.
			main.RStopPage(() => {
				_stop = true;
			});
		} else {
			_StopPage3D();
		}
	}
	
	/// <summary>
	/// onStopPage always fires, onStopFlow only when _stop is set; clearing _IsPlaying ends
	/// _PageProcess on its next iteration.
	/// </summary>
	void _StopPage3D() {
		timeline.AutoScroll();
		
		if (onStopPage != null) {
			onStopPage();
		}
		if (_stop && onStopFlow != null) {
			onStopFlow();
		}
		
		_IsPlaying = false;
		if (main.CommanderIsReady&&model.IsReady) {
			main.poseWindow.autoSyncModeButton.IsEnabled = (main.connectionStateButton.IsChecked && model.IsReady);
		}
	}
	
	/// <summary>
	/// Does not clear _IsPlaying; the page coroutine keeps running and only the editor cover and
	/// auto-sync button change.
	/// </summary>
	void _PausePage3D() {
		if (main.CommanderIsReady&&model.IsReady) {
			main.poseWindow.autoSyncModeButton.IsEnabled = (main.connectionStateButton.IsChecked && model.IsReady);
		}
		if (onPausePage != null) {
			onPausePage();
		}
	}
	
	
	#endregion
	
	public void StopAll() {
		StopFlow();
		StopPage();
	}
	
	public void RegisterEvent() {
		// Toggling the connection either way stops all playback.
		main.connectionStateButton.onCheck += delegate(bool isChecked) {
			StopAll();
		};
		
		main.pageWindow.pageEditWindow.onOpen += _StopPage3D;
		main.controlParamWindow.onOpen += _StopPage3D;
		main.weightGroupWindow.onOpen += _StopPage3D;
		
		main.flowWindow.flowEditWindow.onOpen += StopFlow;
		main.flowWindow.currentFlowEditWindow.onOpen += StopFlow;
		main.flowWindow.exitFlowEditWindow.onOpen += StopFlow;
		
		main.dimWindow.onOpen += StopAll;
		
		stopPageButton.onClick += StopPage;
		// A page plays only if one is picked, it has steps, and its precompiled frame count fits
		// main.PageStorage; the last two failures uncheck the toggle again. Unchecking pauses
		// locally only outside auto-sync mode.
		playPageButton.onCheck += delegate (bool isChecked) {
			if (isChecked) {
				UIItemBase item = main.pageWindow.pageList3.PickedItem;
				if (item == null) {
					GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after selecting the motion unit.");
					return;
				}
				Motion2.Page page = main.pageWindow.pageList3.PickedItem.GetData<Motion2.Page>(1);
				if (page.stepList.Count == 0) {
					IsPressedPlayPageButton = false;
					return;
				}
				
				int totalFrames = MotionCompiler.Instance.PreCompile(page);
				if (totalFrames > main.PageStorage) {
				    GUIMainBase.Log(GUIMainBase.LogType.Error, "Controller Memory capacity has been exceeded.");
					IsPressedPlayPageButton = false;
					return;
				}
				
				PlayPage(page);
			} else {
			    if (!main.IsAutoSyncMode)
					_PausePage3D();
			}
		};
		
		exitFlowButton.onClick += ExitFlow;
		stopFlowButton.onClick += StopFlow;
		// A flow plays only if one is picked, it has units, their main pages have at least one
		// step in total, and its precompiled frame count fits main.PageStorage.
		playFlowButton.onCheck += delegate (bool isChecked) {
			if (isChecked) {
				UIItemBase item = main.flowWindow.flowList.PickedItem;
				if (item == null) {
				    GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after selecting the motion.");
					return;
				}
				Motion2.Flow flow = item.GetData<Motion2.Flow>(1);
				
				if (flow.unitList.Count == 0) {
					IsPressedPlayFlowButton = false;
					return;
				}
				
				// Units are counted together, so a flow whose units have 0 and 3 steps passes with
				// a total of 3.
				int totalCount = 0;
				foreach (var unit in flow.unitList) {
					totalCount += unit.main.stepList.Count;
				}
				
				if (totalCount == 0) {
					IsPressedPlayFlowButton = false;
					return;
				}
				
				
				int totalFrames = MotionCompiler.Instance.PreCompile(flow);
				if (totalFrames > main.PageStorage) {
				    GUIMainBase.Log(GUIMainBase.LogType.Error, "Controller Memory capacity has been exceeded.");
					IsPressedPlayFlowButton = false;
					return;
				}
				
				PlayFlow(flow);
			} else {
			    if (!main.IsAutoSyncMode)
					_PauseFlow3D();
			}
		};
		
		onPlayPage   = delegate {
			stopPageButton.IsEnabled = true;
			_CoverTimelineEditor();
		};
		onStopPage   = delegate {
			stopPageButton.IsEnabled = false;
			IsPressedPlayPageButton = false;
			_UnCoverTimelineEditor();
			playPageButton.IsEnabled = true;
		};
		onPausePage   = delegate {
			_UnCoverTimelineEditor();
		};
		onPlayFlow   = delegate {
			stopFlowButton.IsEnabled = true;
			exitFlowButton.IsEnabled = true;
			_CoverFlowEditor();
		};
		onStopFlow   = delegate {
			stopFlowButton.IsEnabled = false;
			exitFlowButton.IsEnabled = false;
			IsPressedPlayFlowButton = false;
			_UnCoverFlowEditor();
			playFlowButton.IsEnabled = true;
			// Resetting _stop here keeps the next page from ending early.
			_stop = false;
		};
		onPauseFlow   = delegate {
			exitFlowButton.IsEnabled = false;
			_UnCoverFlowEditor();
		};
		onPlayNextFlowUnit   = delegate {
			exitFlowButton.IsEnabled = true;
		};
	}
	
	/// <summary>
	/// Does nothing unless the play-flow toggle is checked, so a flow unchecked between units ends
	/// its chain here.
	/// </summary>
	void _FlowProcessRelay(Motion2.Flow flow, int ix, double startLoadTime) {
		if (!IsPressedPlayFlowButton) {
			return;
		}
		
		if (flow.unitList.Count == 0) {
			_StopFlow3D();
			return;
		}
		
		// When unit ix ends, the next unit plays; after the last one, the flow jumps to
		// returnIndex if that unit's main page ends past frame 0; otherwise everything stops and
		// the total time is logged.
		_onEndPage = delegate {
			
			int unitIx = ix + 1;
			
			if (flow.unitList.Count > unitIx) {
				// _startTime has already been moved by _PageProcess to the end time of the
				// finished page, so the next unit's timing starts from there rather than from the
				// current frame time.
				_FlowProcessRelay(flow, unitIx, _startTime);
			} else {
				if (flow.returnIndex >= 0) {
					if (flow.unitList[flow.returnIndex].main.stepList.Count > 0) {
						if (flow.unitList[flow.returnIndex].main.stepList[flow.unitList[flow.returnIndex].main.stepList.Count-1].frame > 0) {
							_FlowProcessRelay(flow, flow.returnIndex, _startTime);
							return;
						}
					}
				}
				_StopFlow3D();
				_StopPage3D();
				_StopTimeChecker();
			}
		};

		Motion2.FlowUnit unit = flow.unitList[ix];
		
		if (unit.IsExitable) {
			// For an exitable unit, an exit plays the unit's exit page at exitSpeed for one loop;
			// swapping _onExitPage to _StopFlow3D means a further exit during that page only stops
			// the flow.
			_onExitPage = delegate {
				UnityEngine.Debug.Log("_onExitPage");
				_onExitPage = _StopFlow3D;
				//すぐに次のunitに行って再生すると、
				//playFlowButton.IsChecked がfalseになっており、
				//_IsPlayingがfalseのまま再生が停止してしまう。対策として。
				_onEndPage = null;
				timeline.ResetCursor();
				timeline.AutoScroll();
				diagram.Pick(ix, SelectedState.Selected1);
				diagram.AutoScroll();
				_PlayPage(unit.exit, Time.timeSinceLevelLoad, unit.exitSpeed, 1);
				exitFlowButton.IsEnabled = false;
			};
		} else {
			// A unit without an exit page just stops the flow and page on exit.
			_onExitPage = delegate {
				UnityEngine.Debug.Log("_onExitPage null");
				_StopFlow3D();
				_StopPage3D();
			};
		}
		
		timeline.ResetCursor();
		timeline.AutoScroll();
		diagram.Pick(ix, SelectedState.Selected1);
		diagram.AutoScroll();
		// The handler re-enables the exit button, which the exit path disables.
		if (onPlayNextFlowUnit != null) {
			onPlayNextFlowUnit();
		}
		// The main page plays with the unit's own speed and loop count.
		_PlayPage(unit.main, startLoadTime, unit.mainSpeed, unit.loop);
	}
	
	IEnumerator _PageProcess(Motion2.Page page, float playSpeed, int loop) {
		_stop = false;
		_exit = false;
		
		// Set time step divided by model's step
		playSpeed = (32f / (int)(32f / playSpeed));
		
		float secondPerFrame = _SecondPerFrame;
		lastFrame = page.stepList.Count==0?-1:page.stepList[page.stepList.Count-1].frame;
		// If the cursor is at or past the last frame, playback restarts from frame 0; otherwise it
		// resumes at the cursor.
		int startFrame = timeline.CursorFrame>=lastFrame?0:timeline.CursorFrame;
		
		// An empty page still runs _onEndPage, so a flow moves past it.
		if (lastFrame < 0) {
			_StopPage3D();
			if (_onEndPage != null) {
				_onEndPage();
			}
			yield break;
		}
		
		SetPage(page);
		while (_IsPlaying) {
			float currentTime = Time.timeSinceLevelLoad;
			if (!IsPressedPlayButton) {
				// While paused, the start time moves forward with each frame, so elapsed playing
				// time does not grow.
				_startTime += Time.deltaTime;
			} else {
				double playingTime = (currentTime - _startTime) * playSpeed;
				// Example: startFrame 10, elapsed 0.5 s, speed 2, 0.025 s per frame gives 1.0 /
				// 0.025 = 40, so frame 50.
				int frame = startFrame + Mathf.FloorToInt((float)(playingTime / secondPerFrame));
				
				//速度を1より大きい値に（例:playSpeed=2.0f）した時、たまに最終フレームをスキップする問題を回避。
				if (lastFrame <= frame) {
					
					// At the last frame, exit is checked before stop, and stop before looping.
					if (_exit) {
						_exit = false;
						timeline.SetCursor(lastFrame);
						_StopPage3D();
						if (_onExitPage != null) {
							_onExitPage();
						}
						break;
					}
					if (_stop) {
						_StopPage3D();
						timeline.SetCursor(lastFrame);
						timeline.AutoScroll();
						break;
					}
					// Each pass uses one loop; with loop 3 the page plays three times, and a loop
					// of 0 or less ends after one pass.
					loop--;
					if (loop > 0) {
						// Moves the start time by one pass, lastFrame × secondPerFrame /
						// playSpeed, and recomputes the frame for the next pass.
						_startTime += lastFrame * secondPerFrame / playSpeed;
						playingTime = (currentTime - _startTime) * playSpeed;
						frame = startFrame + Mathf.FloorToInt((float)(playingTime / secondPerFrame));
					} else {
						
						// Without a chained page, _stop is set so _StopPage3D also fires
						// onStopFlow and resets the flow controls.
						if (_onEndPage == null) {
							_stop = true;
						}
						
						_StopPage3D();
						timeline.SetCursor(lastFrame);
						timeline.AutoScroll();
						if (_onEndPage != null) {
							// Moves the start time to the page's end time before chaining, so the
							// next unit continues the same timeline.
							_startTime += lastFrame * secondPerFrame / playSpeed;
							_onEndPage();
						}
						break;
					}
				}
				// Applied every playing frame, including the frame recomputed for a new loop.
				timeline.CursorFrame = frame;
				timeline.AutoScroll();
			}
			yield return null;
		}
	}
	
	void _StartTimeChecker() {
		if (PlatformPluginsManager.IsWindows) {
			windowsTimer.Start();
		} else if (PlatformPluginsManager.IsOSX) {
			osxTimer = Time.time;
		}
	}
	/// <summary>
	/// Logs the time measured since _StartTimeChecker with three decimals; on other platforms
	/// nothing is logged.
	/// </summary>
	void _StopTimeChecker() {
		if (PlatformPluginsManager.IsWindows) {
			windowsTimer.Stop();
			double nanoseconds = windowsTimer.Duration;
			GUIMainBase.Log(GUIMainBase.LogType.Notice,"Expected total playing-time :");
			GUIMainBase.Log(GUIMainBase.LogType.Notice, string.Format("    {0:f3}(s)", nanoseconds));
			UnityEngine.Debug.Log("playTime : " + nanoseconds);
		}else if (PlatformPluginsManager.IsOSX) {
			double nanoseconds = Time.time - osxTimer;
			GUIMainBase.Log(GUIMainBase.LogType.Notice,"Expected total playing-time :");
			GUIMainBase.Log(GUIMainBase.LogType.Notice, string.Format("    {0:f3}(s)", nanoseconds));
			UnityEngine.Debug.Log("playTime : " + nanoseconds);
		}
	}

	// ページウインドウの表示をシーンに表示されているページに切り替える。
	public void SetPage(Motion2.Page page) {
		// The matching page is picked only if the list already has a picked item; the first item
		// whose data equals page is chosen.
		UIList3 uiList = main.pageWindow.pageList3;

		if (uiList.PickedItems.Count > 0) {
			foreach (UIItemBase iesm in uiList.items) {
				if (page == iesm.GetData<Motion2.Page>(1)) {
					uiList.Pick(iesm, SelectedState.Selected1);
					break;
				}
			}
		}
	}
	void _UnCoverFlowEditor() {
		foreach (Window window in flowBlockingWindows) {
			window.Close();
		}
	}
	void _CoverFlowEditor() {
		foreach (Window window in flowBlockingWindows) {
			window.Open();
		}
	}
	void _UnCoverTimelineEditor() {
		foreach (Window window in timelineBlockingWindows) {
			window.Close();
		}
	}
	void _CoverTimelineEditor() {
		foreach (Window window in timelineBlockingWindows) {
			window.Open();
		}
	}

}
