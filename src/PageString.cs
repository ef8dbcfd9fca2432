/*
 * Holds one page of a compiled motion as joint step values with timing, and renders it as a
 * page_begin/page_end text block. The copy constructor takes a new name and duplicates the scalar
 * settings, the compliance array and the lists of another page. ToStringFormat writes the name,
 * the compliance, play parameters built from the next and exit pages' call indices, and one line
 * per step.
 */
using System;
using System.Text;
using System.Collections.Generic;

[System.Serializable]
public class PageString
{
	public bool callSite;
	public string name;
	public int[] compliance;
	public int callIndex;
	public PageString next;
	public PageString exit;
	public List<int[]> steps = new List<int[]>();
	public List<float> pauseTimes = new List<float>();
	public List<float> playTimes = new List<float>();
	
	public int loop;
	public float speed;
	public int acceleration;
	public bool exitEqualsNext;

	public PageString()
	{
	}

	/// <summary>
	/// next, exit and exitEqualsNext are left unset. The steps list is new, but its int arrays are
	/// the same instances as the source's.
	/// </summary>
	public PageString(string newName, PageString data)
	{
		name = newName;
		callSite = data.callSite;
		callIndex = data.callIndex;
		loop = data.loop;
		speed = data.speed;
		acceleration = data.acceleration;

		compliance = new int[data.compliance.Length];
		for (int i = 0; i < data.compliance.Length; ++i) {
			compliance[i] = data.compliance[i];
		}

		steps = new List<int[]>();
		for (int i = 0; i < data.steps.Count; ++i) {
			steps.Add(data.steps[i]);
		}

		pauseTimes = new List<float>();
		for (int i = 0; i < data.pauseTimes.Count; ++i) {
			pauseTimes.Add(data.pauseTimes[i]);
		}

		playTimes = new List<float>();
		for (int i = 0; i < data.playTimes.Count; ++i) {
			playTimes.Add(data.playTimes[i]);
		}
	}

	public string ToStringFormat()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("page_begin\n");
		sb.Append(string.Format("name={0}", name)+"\n");
		sb.Append("compliance=");
		// Exactly 26 compliance values are written, the first 25 each followed by a space and the
		// 26th by a newline, so compliance needs at least 26 entries.
		for (int i = 0; i < 25; ++i) {
			sb.Append(compliance[i] + " ");
		}
		sb.Append(compliance[25] + "\n");
		
		sb.Append(string.Format("play_param={0} {1} {2} {3:f3} {4}", next == null ? 0 : next.callIndex, exit == null ? 0 : exit.callIndex, loop, speed, acceleration) + "\n");
		
		for(int i = 0; i < steps.Count; i++)
		{
			sb.Append("step=");
			
			for(int j=0;j<steps[i].Length;j++) {
				sb.Append(steps[i][j]+" ");
			}
			
			// pauseTimes and playTimes are indexed by step, so both need at least steps.Count
			// entries.
			sb.Append(string.Format("{0:f3} {1:f3}", pauseTimes[i], playTimes[i]) + "\n");
		}
		sb.Append("page_end\n");

		return sb.ToString();
	}
}
