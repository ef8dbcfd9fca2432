/*
 * Plays an audio file by starting wmplayer.exe minimized with the quoted path as its argument, and
 * keeps the Process in _wmPlayerProcess. Each play first stops playback, and quitting the
 * application stops it too. When no process is held, stopping kills every running process named
 * wmplayer, including ones this component did not start. Otherwise only the held process is killed
 * and the reference cleared.
 */
using UnityEngine;
using System.Diagnostics;

public class WMPlayer : SingletonBase<WMPlayer>
{
    private Process _wmPlayerProcess;

    #region MonoBehaviour functions
    protected override void OnApplicationQuit()
    {
        base.OnApplicationQuit();

        StopExternalAudio();
    }
    #endregion

    #region method
    public void PlayExternalAudio(string filePath)
    {
        StopExternalAudio();

        if (_wmPlayerProcess == null)
        {
            // The Process object is reused across plays; Start is called again with the new
            // arguments.
            _wmPlayerProcess = new Process();

            _wmPlayerProcess.StartInfo.FileName = "wmplayer.exe";
        }

        // An empty path still stops current playback but starts nothing.
        if (!string.IsNullOrEmpty(filePath))
	    {
            // Quotes keep a path containing spaces together as one argument.
            string arguments = '"' + filePath + '"';

            _wmPlayerProcess.StartInfo.Arguments = arguments;

            _wmPlayerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;

            _wmPlayerProcess.Start();
	    }
    }

    public void StopExternalAudio()
    {
        if (_wmPlayerProcess == null)
        {
            Process[] allProcess = Process.GetProcesses();

            foreach (Process process in allProcess)
            {
                // HasExited throws InvalidOperationException or Win32Exception for processes it cannot
                // query; those are logged and skipped.
                try
                {
                    if (process.HasExited == false)
                    {
                        if (process.ProcessName == "wmplayer")
                        {
                            process.Kill();
                        }
                    }
                }
                catch (System.InvalidOperationException exception)
                {
                    System.Console.WriteLine(exception);
                }
                catch (System.ComponentModel.Win32Exception exception)
                {
                    System.Console.WriteLine(exception);
                }
            }
        }

        if (_wmPlayerProcess != null)
        {
            try
            {
                if (_wmPlayerProcess.HasExited == false)
                {
                    _wmPlayerProcess.Kill();
                    // Cleared only if the process was still running; one that exited on its own
                    // stays referenced, and the next stop skips the scan of all processes.
                    _wmPlayerProcess = null;
                }
            }
            catch (System.InvalidOperationException exception)
            {
                System.Console.WriteLine(exception);
            }
        }
    }
    #endregion
}
