/*
 * Measures named time spans in milliseconds and logs them once. Enable(true) must come first, or
 * StartCount and EndCount do nothing. StartCount stores the current tick under a name, EndCount
 * turns it into an elapsed time kept in a sorted table, and GetResult prints that table.
 */
using UnityEngine;
using System.Collections.Generic;
using PELTARO;

public class TickCounter : SingletonClass<TickCounter> {
	Dictionary<string, int> m_TickDic = new Dictionary<string,int>();
	/// <summary>
	/// The table is keyed by elapsed milliseconds, so results print fastest first. A later session
	/// with the same cost is dropped.
	/// </summary>
	SortedDictionary<int, string> m_ResultDic = new SortedDictionary<int,string>();
	bool m_IsActive = false;

	int m_InitTick = System.Environment.TickCount;
	public void Enable(bool enable)
	{
		m_IsActive = enable;
	}

	public void StartCount(string sessionname)
	{
		if (!m_IsActive)
			return;
		if (m_TickDic.ContainsKey(sessionname))
		{
			Debug.Log(string.Format("TickCounter==>Warning, you have already started tick counter with name:{0}.", sessionname));
			return;
		}
		m_TickDic.Add(sessionname, System.Environment.TickCount);
	}

	public void EndCount(string sessionname)
	{
		if (!m_IsActive)
			return;
		if (!m_TickDic.ContainsKey(sessionname))
		{
			Debug.Log(string.Format("TickCounter==>Warning, there is no tick counter with name:{0}.", sessionname));
			return;
		}
		int endtick = System.Environment.TickCount;
		// For example, a start of 1000 and an end of 1250 give 250 ms. Removing the name lets the
		// same session be timed again.
		int timecost = endtick - m_TickDic[sessionname];
		m_TickDic.Remove(sessionname);
		
		if (!m_ResultDic.ContainsKey(timecost))
			m_ResultDic.Add(timecost, sessionname);
	}

	bool m_OutputOnce = false;
	/// <summary>
	/// Prints only on the first call; later calls log nothing, even if new results have arrived.
	/// </summary>
	public void GetResult()
	{
		if (!m_OutputOnce)
		{
			Debug.Log("=========================================Tick Counter Result=========================================");
			int i = 0;
			foreach (int tick in m_ResultDic.Keys)
			{
				Debug.Log(string.Format("{0} : {1} time spend: {2} ms", i, m_ResultDic[tick], tick));
				i++;
			}
			Debug.Log("=========================================Tick Counter Result=========================================");
		}
		m_OutputOnce = true;
	}
}
