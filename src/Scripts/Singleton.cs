/*
 * Builds one instance of the derived type with new T() on first access; derived types supply
 * Reset.
 */
using UnityEngine;

//Pure C# Singleton
public abstract class Singleton <T> where T : Singleton <T>, new()
{
	protected static T m_instance;
	
	public static T Instance
	{
		get
		{
			if (m_instance == null)
				m_instance = new T();
			
			return m_instance;
		} 
	}

	public abstract void Reset ();
}
