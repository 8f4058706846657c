/*
 * Caches tk2d sprite collections and sprite animations for aliens and robots, loading each one by
 * name from Resources on the first request and returning the cached object after that. There is a
 * separate dictionary for each asset kind, each keyed by sprite name, so the same name can map to
 * different assets in each one. Reset empties all the caches, so the next request loads the asset
 * again.
 */
using UnityEngine;

using System.Collections.Generic;

public class GameSpriteManager : Singleton<GameSpriteManager> {

	private Dictionary<string, tk2dSpriteCollectionData> m_spriteDataDict;	

	private Dictionary<string, tk2dSpriteCollectionData> m_robotDataDict;	
	
	private Dictionary<string, tk2dSpriteAnimation> m_jumpAnimDict;
	private Dictionary<string, tk2dSpriteAnimation> m_robotAnimDict;

	/// <summary>
	/// The constructor sets the singleton instance itself, so the most recently built instance
	/// becomes the shared one.
	/// </summary>
	public GameSpriteManager () {

		Singleton<GameSpriteManager>.m_instance = this;
		
		m_spriteDataDict = new Dictionary<string, tk2dSpriteCollectionData>();
		
		m_robotDataDict = new Dictionary<string, tk2dSpriteCollectionData>();
		
		m_jumpAnimDict = new Dictionary<string, tk2dSpriteAnimation>();
		m_robotAnimDict = new Dictionary<string, tk2dSpriteAnimation>();
	}
	
	/// <summary>
	/// The path is built from the name: "X" loads AlienSprites/X_SpriteCollection. Resources.Load
	/// returns null when no asset exists at that path, and that null is cached, so later calls
	/// return null without trying to load again.
	/// </summary>
	public tk2dSpriteCollectionData GetAlienSpriteData (string alienSpriteName) {

		if (!m_spriteDataDict.ContainsKey(alienSpriteName)) {

			string resourcePath = string.Format("AlienSprites/{0}_SpriteCollection", alienSpriteName);

			tk2dSpriteCollectionData spriteData = Resources.Load<tk2dSpriteCollectionData>(resourcePath);

			m_spriteDataDict.Add(alienSpriteName, spriteData);
			Debug.Log("Loading " + alienSpriteName + " Sprite Collection Data");
		}

		return m_spriteDataDict[alienSpriteName];
	}

	public tk2dSpriteCollectionData GetRobotSpriteData (string robotSpriteName) {

		if (!m_robotDataDict.ContainsKey(robotSpriteName)) {

			string resourcePath = string.Format("RobotSprites/{0}_SpriteCollection", robotSpriteName);

			tk2dSpriteCollectionData spriteData = Resources.Load<tk2dSpriteCollectionData>(resourcePath);

			m_robotDataDict.Add(robotSpriteName, spriteData);

			Debug.Log("Loading " + robotSpriteName + " Sprite Collection Data");
		}

		return m_robotDataDict[robotSpriteName];
	}

	public tk2dSpriteAnimation GetAlienJumpAnimation (string alienSpriteName) {

		if (!m_jumpAnimDict.ContainsKey(alienSpriteName)) {

			string resourcePath = string.Format("AlienJumpAnims/{0}_SpriteAnimation", alienSpriteName);

			tk2dSpriteAnimation spriteAnimation = Resources.Load<tk2dSpriteAnimation>(resourcePath);
			
			m_jumpAnimDict.Add(alienSpriteName, spriteAnimation);

			Debug.Log("Loading " + alienSpriteName + " Sprite Animation Data");
		}

		return m_jumpAnimDict[alienSpriteName];
	}

	public tk2dSpriteAnimation GetRobotAnimation (string robotSpriteName) {

		if (!m_robotAnimDict.ContainsKey(robotSpriteName)) {

			string resourcePath = string.Format("RobotAnims/{0}_SpriteAnimation", robotSpriteName);

			tk2dSpriteAnimation spriteAnimation = Resources.Load<tk2dSpriteAnimation>(resourcePath);
			
			m_robotAnimDict.Add(robotSpriteName, spriteAnimation);

			Debug.Log("Loading " + robotSpriteName + " Sprite Animation Data");
		}

		return m_robotAnimDict[robotSpriteName];
	}

	/// <summary>
	/// Only the dictionaries are cleared here, and the loaded assets themselves are not unloaded.
	/// </summary>
	public override void Reset () {

		m_spriteDataDict.Clear();

		m_robotDataDict.Clear();

		m_jumpAnimDict.Clear();
		m_robotAnimDict.Clear();

		Debug.Log("Cleaning GameSpriteManager");
	}
}
