/*
 * Caches the scene's LevelManagerBase, searching again only while the cached reference is null.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Vars
{
	private static LevelManagerBase m_manager;
	public static LevelManagerBase manager
	{
		get
		{
			if (m_manager==null) 
			{
				m_manager=GameObject.FindObjectOfType<LevelManagerBase>();
			}
			return m_manager;
		}
	}
}
