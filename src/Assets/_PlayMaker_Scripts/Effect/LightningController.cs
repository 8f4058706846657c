/*
 * Draws animated lightning from each point in m_startPosList to one shared target point, using
 * tk2d sprites that are created once under m_boltRoot and reused. Awake builds one bolt list per
 * start point per loop, sized to the number of segments a path will have, plus one glow and one
 * corner spot per start point, and then hides the root. ShowLightning stores the target, places
 * the spots, lays out every bolt and shows the root. While the effect is shown, Update builds
 * fresh jagged paths every BOLT_DELAY seconds. Each path is made by repeatedly splitting segments
 * at a shifted midpoint, and each segment is drawn by placing, rotating and stretching one sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public struct Segment {
	public Vector2 start;
	public Vector2 end;
	
	public Segment(Vector2 start, Vector2 end) {
		this.start = start;
		this.end = end;
	}
}

public class LightningController : MonoBehaviour {
	public GameObject m_boltPrefab;
	public GameObject m_glowPrefab;
	public GameObject m_spotPrefab;
	public Transform m_boltRoot;
	public int m_loopCount = 1;

	public List<float> m_thickScale;
	public List<Vector2> m_startPosList;

	public float BOLT_OFFSET = 50f;
	public float BOLT_DELAY = 0.4f;
	public int BOLT_MAX_GENERATION = 4;
	public float BOLT_SCALE_UNIT = 8.0f;
	public float EXTRA_SCALE = 0.15f;

	private float m_time = 0;
	private List<tk2dSlicedSprite> m_glowSpriteList;
	private List<tk2dSprite> m_spotList;
	
	private List<List<tk2dBaseSprite>> m_boltLists;

	private Vector2 m_targetPoint;

	private bool m_show = false;

	void Awake () {
		m_show = false;
		m_time = 0;
		// Each subdivision generation doubles the segment count, starting from one, so a path has
		// 2^BOLT_MAX_GENERATION segments. With 4 generations that is 16 sprites per list.
		// DrawLightningByPoints takes sprites by segment index, so this size has to match the
		// generation count used later.
		int max = (int)Mathf.Pow(2, BOLT_MAX_GENERATION);

		// The lists are stored flat: start point i, loop j uses list i*m_loopCount+j, the same
		// index that UpdateLightningPoints uses.
		int loopNum = m_loopCount * m_startPosList.Count;
		m_boltLists = new List<List<tk2dBaseSprite>> (loopNum);
		for(int i = 0; i < loopNum; i++) {
			List<tk2dBaseSprite> boltList = GenerateBoltPrefabs(max);
			m_boltLists.Add(boltList);
		}

		m_glowSpriteList = new List<tk2dSlicedSprite> (m_startPosList.Count);
		m_spotList = new List<tk2dSprite> (m_startPosList.Count);
		for(int i = 0; i < m_startPosList.Count; i++) {
			GameObject glow =  (GameObject) Instantiate (m_glowPrefab, Vector3.zero, Quaternion.identity); 
			glow.transform.parent = m_boltRoot;
			m_glowSpriteList.Add(glow.GetComponent<tk2dSlicedSprite>());
			
			GameObject spot =  (GameObject) Instantiate (m_spotPrefab, Vector3.zero, Quaternion.identity); 
			spot.transform.parent = m_boltRoot;
			m_spotList.Add(spot.GetComponent<tk2dSprite>());
		}

		// Everything stays hidden until ShowLightning turns the root on.
		m_boltRoot.gameObject.SetActive(false);
	}

	public void ShowLightning(){
		ShowLightning (m_targetPoint);
	}

	/// <summary>
	/// This is meant to run with StartCoroutine. It uses whatever target was last stored through
	/// SetTarget, and when the delay ends it hands the controller back to EffectManager's pool.
	/// </summary>
	public IEnumerator ShowLightningCoroutine(float hideAfterSec){
		ShowLightning( m_targetPoint );
		yield return new WaitForSeconds(hideAfterSec);

		HideLightning ();

		EffectManager.Instance.AddLightningToPool(this);
	}

	/// <summary>
	/// Any variation above 0 selects the second sprite set; 0 or a negative value selects the
	/// default set. The change applies to every glow, spot and bolt sprite.
	/// </summary>
	public void SetLightningColor(int variation){
		string boltSpriteName = "eft_power_light";
		string glowSpriteName = "eft_card_lightling_glow";
		string cornerSpriteName = "eft_card_lightling_corner";
		if (variation > 0) {
			boltSpriteName = "eft_power_light2";
			glowSpriteName = "eft_card_lightling_glow2";
			cornerSpriteName = "eft_card_lightling_corner2";
		}
		
		// Change Sprite for Glow
		for (int i = 0; i < m_glowSpriteList.Count; i++) {
			m_glowSpriteList [i].SetSprite (glowSpriteName);
		}

		// Change Sprite for Corner
		for (int i = 0; i < m_spotList.Count; i++) {
			m_spotList [i].SetSprite (cornerSpriteName);
		}

		// Change Sprite for Bolt
		for (int i = 0; i < m_boltLists.Count; i++) {
			for(int j = 0; j < m_boltLists[i].Count; j++) {
				m_boltLists [i][j].SetSprite ( boltSpriteName );
			}

		}
	}

	/// <summary>
	/// The target has to be stored before UpdateLightningPoints runs, because both the bolt paths
	/// and the glow read m_targetPoint.
	/// </summary>
	public void ShowLightning(Vector2 target){
		m_show = true;
		SetTarget (target);
		UpdateSpotsPosition ();

		UpdateLightningPoints();
		
		m_boltRoot.gameObject.SetActive (true);
	}
	
	public void SetTarget(Vector2 target){
		m_targetPoint = target;
	}

	public void HideLightning(){
		m_show = false;
		// Resetting the timer means the next show waits a full BOLT_DELAY before its first
		// regeneration.
		m_time = 0;
		
		m_boltRoot.gameObject.SetActive (false);
	}

	void Update () {
		if (m_show) {
			// m_time counts in units of BOLT_DELAY, so with 0.4 the paths are rebuilt about every
			// 0.4 s. Subtracting 1 instead of zeroing carries the overshoot into the next
			// interval.
			m_time += Time.deltaTime / BOLT_DELAY;
			if (m_time > 1f) {
				UpdateLightningPoints ();
				m_time--;
			}
		}
	}
	
	void UpdateLightningPoints(){
		for(int i = 0; i < m_startPosList.Count; i++){
			for(int j = 0; j < m_loopCount; j++){
				// Each loop gets its own random path and the thickness m_thickScale[j], so
				// m_thickScale needs at least m_loopCount entries.
				List<Segment> segments = GenerateLightningPoints ( m_startPosList [i ], m_targetPoint);
				DrawLightningByPoints( segments, m_boltLists[i*m_loopCount+j], m_thickScale[j]);
			}
		}
	}
	
	void UpdateSpotsPosition(){
		for (int i = 0; i < m_startPosList.Count; i++) {
			m_spotList[i].transform.position = m_startPosList[i];
		}
	}

	List<tk2dBaseSprite> GenerateBoltPrefabs(int count){
		List<tk2dBaseSprite> boltList = new List<tk2dBaseSprite> (count);
		for (int i = 0; i < count; i++)
		{
			GameObject bolt =  (GameObject) Instantiate (m_boltPrefab, Vector3.zero, Quaternion.identity); 
			bolt.transform.parent = m_boltRoot;
			tk2dBaseSprite sprite = bolt.GetComponent<tk2dBaseSprite>();
			boltList.Add( sprite );
		}

		return boltList;
	}

	/// <summary>
	/// Each generation replaces every segment with two halves joined at a shifted midpoint, so the
	/// segments stay in order and connected from start to target, and both ends stay fixed. The
	/// shift is scaled by the dot product of the midpoint's direction from the world origin with
	/// the segment's direction. A midpoint that is perpendicular to its segment, or sits at the
	/// origin, gives 0 and is not moved at all.
	/// </summary>
	List<Segment> GenerateLightningPoints( Vector2 start, Vector2 target ){
		List<Segment> segments = new List<Segment>(32);
		segments.Add (new Segment (start, target));
		for (int i = 0; i < BOLT_MAX_GENERATION; ++i) {
			List<Segment> newSegments = new List<Segment> (segments.Count * 2);
			
			for(int j = 0; j < segments.Count; j++) {
				Segment e = segments[j];
				//Creates a midpoint that is the average of the segment's two endpoints
				Vector2 mid = new Vector2 ((e.start.x + e.end.x) * 0.5f, (e.start.y + e.end.y) * 0.5f);
				
				//Offsets the midpoint by random amounts scaled by the dot product of the midpoint and segment directions
				float ds = Vector2.Dot (mid.normalized, (e.end - e.start).normalized);
				float value1 = ds * Random.Range (-BOLT_OFFSET, BOLT_OFFSET);
				float value2 = ds * Random.Range (-BOLT_OFFSET, BOLT_OFFSET);
				mid.x += value1;
				mid.y += value2;
				
				//Creates two new segments from our original segment by connecting through our new midpoint
				newSegments.Add (new Segment (e.start, mid));
				newSegments.Add (new Segment (mid, e.end));
			}
			//Set our main segments list to our newly created segments
			segments.Clear ();
			segments.AddRange (newSegments);
		}
		return segments;
	}
	
	/// <summary>
	/// Each sprite's pivot goes on the segment start and is rotated so its local up axis runs along
	/// the segment; the -90 is needed because Atan2 measures from the x axis. The y scale is length
	/// / BOLT_SCALE_UNIT + EXTRA_SCALE, so a 40-unit segment with unit 8 gives 5 + 0.15 = 5.15.
	/// </summary>
	void DrawLightningByPoints( List<Segment> segmentList, List<tk2dBaseSprite> objList, float thickness ){
		for (int i = 0; i < segmentList.Count; i++) {
			tk2dBaseSprite sprite = objList[i];
			sprite.transform.position = segmentList[i].start;
			Vector2 newLine = (segmentList[i].end - segmentList[i].start);
			float angle = Mathf.Atan2 (newLine.y, newLine.x) * Mathf.Rad2Deg - 90f;
			sprite.transform.localEulerAngles = new Vector3 (0, 0, angle);
			float scaleY = (newLine.magnitude) / BOLT_SCALE_UNIT + EXTRA_SCALE;
			sprite.transform.localScale = new Vector3 (thickness, scaleY, sprite.transform.localScale.z);
		}

		// Positioning the Glow
		for (int i = 0; i < m_startPosList.Count; i++) {
			m_glowSpriteList[i].transform.position = m_startPosList[i];
			Vector2 newLine = (m_targetPoint - m_startPosList[i]);
			Vector2 dimension = m_glowSpriteList[i].dimensions;
			dimension.y = Mathf.Max(100f, newLine.magnitude);
			m_glowSpriteList[i].dimensions = dimension;
			float angle = Mathf.Atan2 (newLine.y, newLine.x) * Mathf.Rad2Deg - 90f;
			m_glowSpriteList[i].transform.localEulerAngles = new Vector3(0, 0, angle);
		}
	}
}
