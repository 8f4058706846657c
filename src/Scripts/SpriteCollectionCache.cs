/*
 * Keeps one persistent instance holding two tk2d sprite collections and picks between them by
 * sprite name.
 */
using UnityEngine;

public class SpriteCollectionCache : MonoBehaviour 
{

	private static SpriteCollectionCache m_instance;

	public tk2dSpriteCollectionData m_cardIconCollection1;
	public tk2dSpriteCollectionData m_cardIconCollection2;
	

	public static SpriteCollectionCache Instance 
	{
		get 
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<SpriteCollectionCache>();
				if (m_instance != null)
					DontDestroyOnLoad(m_instance.gameObject);
			}  
			return m_instance;
		}
	}

	//------------------------------------------------------

	void Awake()
	{
		// Only the first instance persists; later copies destroy their GameObjects.
		if (m_instance == null) 
		{
			m_instance = this;
			DontDestroyOnLoad(this);
			Debug.Log("SpriteCollectionCache initialized");
		}
		else if(this != m_instance)
			Destroy(gameObject);
	}

	//------------------------------------------------------

	public tk2dSpriteCollectionData GetCollectionByName(string name)
	{
		// -999 is passed as the not-found default. Any name missing from the first collection
		// returns the second one, whether or not it contains the name.
		if (m_cardIconCollection1.GetSpriteIdByName(name, -999) != -999)
			return m_cardIconCollection1;

		return m_cardIconCollection2;
	}

}
