/*
 * Draws link sprites between a chain of monsters and keeps them aimed every frame. LinkRobots
 * appends monsters and takes one pooled link for each neighbouring pair whose later monster is not
 * yet robot-linked, plus a closing link from last to first when three or more are listed. Update
 * re-aims the links in list order while any monsters remain. ClearRobotLinks hides every link,
 * returns it to the pool and empties the monster list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class RobotLinkController : MonoBehaviour
{
	private const int MAX_ROBOT_LINK_COUNT = 30;
	private static RobotLinkController m_instance = null;

	public GameObject m_robotLinkPrefab;

	private Stack<RobotLinkEffect> m_robotLinkPool;	
	private List<RobotLinkEffect> m_robotLinkList;
	private List<TileMonster> m_monsterList;

	public static RobotLinkController Instance{
		get{
			return m_instance;
		}
	}

	// Use this for initialization
	void Awake ()
	{	
		m_instance = this;
		m_robotLinkList = new List<RobotLinkEffect>();
		// All thirty links are built up front, and GetRobotLink pops from this stack. Stack.Pop
		// throws when the stack is empty, so at most this many links can be shown at once.
		m_robotLinkPool = new Stack<RobotLinkEffect>(MAX_ROBOT_LINK_COUNT);
		m_monsterList = new List<TileMonster>(MAX_ROBOT_LINK_COUNT);
		Transform parent = transform;
		for (int i = 0; i < MAX_ROBOT_LINK_COUNT; i++) {
			GameObject link =
				(GameObject)Instantiate (m_robotLinkPrefab, Vector3.zero, Quaternion.identity);
			link.transform.parent = parent;
			link.SetActive(false);
			m_robotLinkPool.Push(link.GetComponent<RobotLinkEffect>());
		}
	}

	void OnDestroy()
	{
		m_instance = null;
		m_robotLinkList.Clear ();
		m_monsterList.Clear ();
		m_robotLinkPool.Clear ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (m_monsterList.Count > 0) {		
			UpdateRobotLinksPosition();
		}
	}

	public void GlowRobotLinks()
	{
		for (int i = 0; i < m_robotLinkList.Count; i++) {
			m_robotLinkList[i].Glow ();
		}
	}

	public void ClearRobotLinks()
	{
		while (m_robotLinkList.Count > 0) {
			// Links are taken from the end so each RemoveAt is cheap, and Hide stops their tweens
			// before they go back to the pool.
			m_robotLinkList[m_robotLinkList.Count - 1].Hide ();
			AddRobotLinkToPool(m_robotLinkList[m_robotLinkList.Count -1]);
			m_robotLinkList.RemoveAt(m_robotLinkList.Count -1);
		}
		m_monsterList.Clear ();
	}

	public void LinkRobots(List<TileMonster> list)
	{		
		// Monsters pile up across calls until ClearRobotLinks. With A, B and C listed, the loop
		// shows B to A, C to B and the closing C to A, three links in all; two monsters get a
		// single link.
		m_monsterList.AddRange (list);
		if (m_monsterList.Count > 1) {			
			for (int i = 1; i < m_monsterList.Count; i++) {
				if (!m_monsterList[i].IsRobotLinked) {
					RobotLinkEffect sprite = GetRobotLink ();
					UpdateRobotLinkPosition(sprite, m_monsterList [i].transform.localPosition, m_monsterList [i - 1].transform.localPosition);
					sprite.Show();
					m_robotLinkList.Add (sprite);
					if (i == m_monsterList.Count -1 && m_monsterList.Count > 2) {
						RobotLinkEffect sprite2 = GetRobotLink ();
						UpdateRobotLinkPosition(sprite2, m_monsterList [i].transform.localPosition, m_monsterList [0].transform.localPosition);
						sprite2.Show();
						m_robotLinkList.Add (sprite2);
					}
				}
			}			
		}
	}

	private void UpdateRobotLinksPosition()
	{
		// Destroyed and life-core monsters drop out first, and the rest are relinked in order.
		// Links past index are deactivated but stay in the list so ClearRobotLinks can still
		// return them.
		CleanMonsterList ();
	
		int index = 0;
		for (int i = 1; i < m_monsterList.Count; i++) {
			if(m_monsterList[i].IsDied) {
				Debug.Log(m_monsterList[i].MonsterName  + " is dead!");
			}

			UpdateRobotLinkPosition(m_robotLinkList[index], m_monsterList[i].transform.localPosition, m_monsterList[i-1].transform.localPosition);
			index++;
			if (i == m_monsterList.Count -1 && m_monsterList.Count > 2) {
				UpdateRobotLinkPosition(m_robotLinkList[index], m_monsterList[i].transform.localPosition, m_monsterList[0].transform.localPosition);
				index++;
			}
		}	

		for (int i = index; i < m_robotLinkList.Count; i++) {
			m_robotLinkList[i].gameObject.SetActive(false);
		}
	}

	private void UpdateRobotLinkPosition(RobotLinkEffect sprite, Vector2 from, Vector2 to)
	{
		// For from (0,0) and to (0,100), Atan2 gives 90 degrees and the width becomes 100, with
		// the sprite placed at from.
		float angle = Mathf.Atan2 (to.y - from.y, to.x - from.x) * 180 / Mathf.PI;	
		sprite.transform.localEulerAngles = new Vector3 (0, 0, angle);
		float distance = Vector2.Distance (from, to);
		sprite.SetWidth (distance);
		sprite.transform.localPosition = from;
	}

	private void CleanMonsterList()
	{
		int i = 0;
		// The index only advances when nothing is removed, so two removable monsters in a row are
		// both dropped.
		while (i < m_monsterList.Count) {
			if (m_monsterList[i].TileState == TILE_STATE.DESTROYED || m_monsterList[i].IsLifeCore){
				m_monsterList.RemoveAt(i);
			}
			else {
				i++;
			}
		}
	}

	RobotLinkEffect GetRobotLink()
	{
		RobotLinkEffect link = m_robotLinkPool.Pop();
		// While shown, a link is parented to the effect manager's tile root. AddRobotLinkToPool
		// moves it back under this controller.
		link.transform.parent = EffectManager.Instance.m_tileRoot;
		link.gameObject.SetActive (true);

		return link;
	}

	void AddRobotLinkToPool(RobotLinkEffect effect)
	{
		effect.transform.parent = transform;
		effect.gameObject.SetActive (false);
		m_robotLinkPool.Push (effect);
	}
}
