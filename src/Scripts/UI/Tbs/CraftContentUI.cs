/*
 * Shows one expedition slot: its title, the ship, cargo and loot sprites, and a button whose style
 * and text follow the expedition state. UpdateCraftContent reads the state from ParseManager and,
 * for running expeditions, the attached CountdownTimer. Timer ticks refresh the label until the
 * timer ends, then rerun UpdateCraftContent to switch to the claim look. SetExpeditionData and
 * SetTimerRef must come first, because the title, state, end date and timer depend on them.
 */
using UnityEngine;
using Parse;
using DG.Tweening;

public class CraftContentUI : UIBase 
{
	public tk2dBaseSprite m_contentSprite;
	public tk2dTextMesh m_titleLabel;
	public tk2dBaseSprite m_shipSprite;
	public tk2dBaseSprite m_shipShadowSprite;
	public ParticleSystem m_shipParticle;
	public tk2dBaseSprite m_cargoSprite;
	public tk2dBaseSprite m_lootSprite;
	public tk2dUIItem m_button;
	public tk2dTextMesh m_buttonLabel;

	public delegate void CraftContentUIDelegate(CraftContentUI content, EXPEDITION_STATE state);
	public event CraftContentUIDelegate OnButtonClicked;

	private ExpeditionData m_data;
	private CountdownTimer m_timerRef;
	private EXPEDITION_STATE m_state;
	private Vector3 m_defaultShipPos;

	private void Awake()
	{
		// Stored so the AVAILABLE state can put the ship back after the moving animation shifted
		// it.
		m_defaultShipPos = m_shipSprite.transform.localPosition;
	}

	public void SetExpeditionData(ExpeditionData data)
	{
		m_data = data;
		m_titleLabel.text = Language.Get("ui_expedition_" + data.m_expeditionId);
	}

	/// <summary>
	/// A non-null timer is subscribed; passing null unsubscribes the current one before it is
	/// cleared.
	/// </summary>
	public void SetTimerRef(CountdownTimer timer)
	{
		if (timer != null) 
		{
			timer.CountdownTimerCallback += OnCountdownTimerUpdated;
		}
		else
		{
			m_timerRef.CountdownTimerCallback -= OnCountdownTimerUpdated;
		}
		m_timerRef = timer;
	}

	public void InitCountdownTimer()
	{
		if (m_timerRef != null)
		{
			// The timer counts from the current time to the end date ParseManager holds for this
			// expedition.
			System.DateTime endDate = ParseManager.Instance.GetExpeditionEndDate(m_data.m_expeditionId);
			m_timerRef.InitTimer(TimeManager.Instance.GetCurrentDate(), endDate);
		}
		else
		{
			Debug.LogWarning("Timer is NULL!");
		}
	}

	public void UpdateCraftContent()
	{
		m_state = ParseManager.Instance.GetExpeditionState(m_data.m_expeditionId);

		// Kill DOTween if need
		if (DOTween.IsTweening(m_shipSprite.transform))
		{
			DOTween.Kill(m_shipSprite.transform);
		}

		if (m_state == EXPEDITION_STATE.AVAILABLE) // Prepare!
		{
			UIUtils.SetButtonEnabled(m_button, true, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
			m_buttonLabel.text = string.Format("{0} {1}",
				Language.Get("ui_prepare"), Language.Get("ui_expedition_" + m_data.m_expeditionId));

			m_cargoSprite.gameObject.SetActive(true);
			m_shipSprite.gameObject.SetActive(true);
			m_shipParticle.Stop();
			m_shipParticle.gameObject.SetActive(false);
			m_shipSprite.transform.localPosition = m_defaultShipPos;
			m_shipShadowSprite.gameObject.SetActive(true);
			m_lootSprite.gameObject.SetActive(false);
		}
		else // Ongoing countdown
		{
			if (m_timerRef != null)
			{
				if (m_timerRef.IsTimerEnded()) // Completed! Claim reward!
				{
					// An ended timer overrides the state read from ParseManager, so
					// ConfirmButtonClicked reports COMPLETED.
					m_state = EXPEDITION_STATE.COMPLETED;

					UIUtils.SetButtonEnabled(m_button, true, BUTTON_STYLE.YELLOW, BUTTON_STYLE.DARK_GREY);
					m_buttonLabel.text = Language.Get("ui_claim_loot");

					m_cargoSprite.gameObject.SetActive(false);
					m_shipParticle.Stop();
					m_shipSprite.gameObject.SetActive(false);
					m_lootSprite.gameObject.SetActive(true);
				}
				else
				{
					UIUtils.SetButtonEnabled(m_button, true, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
					UpdateTimerLabel();

					m_cargoSprite.gameObject.SetActive(false);
					m_shipSprite.gameObject.SetActive(true);
					m_shipParticle.gameObject.SetActive(true);
					m_shipParticle.Play();

					// The ship sits at (0, -30) and moves back and forth by (0, 20) over a random
					// 1.5 to 3 second duration with linear easing.
					Vector3 pos = Vector3.zero;
					pos.y -= 30f;
					m_shipSprite.transform.localPosition = pos;
					float dur = Random.Range(1.5f, 3f);
					DOTweenUtils.MoveBackForth(m_shipSprite.transform, new Vector2(0,20f), dur).SetEase(Ease.Linear);
					m_shipShadowSprite.gameObject.SetActive(false);
					m_lootSprite.gameObject.SetActive(false);
				}
			}
			else
			{
				Debug.LogWarning("TIMER IS NULL");
			}
		}
	}

	private void UpdateTimerLabel()
	{
		if (m_timerRef != null)
		{
			m_buttonLabel.text = string.Format("{0} {1}",
				Language.Get("ui_returning_in"), m_timerRef.ToString());
		}
		else
		{
			Debug.LogWarning("Timer is NULL!");
		}
	}

	public void ConfirmButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		// Passing m_state lets the listener tell a prepare click from a claim or an in-progress
		// click.
		if (OnButtonClicked != null) OnButtonClicked(this, m_state);
	}
	public ExpeditionData ExpeditionData
	{
		get{ return m_data; }
	}

	/// <summary>
	/// Ticks only refresh the label text; the full layout is rebuilt only once the timer has ended.
	/// </summary>
	private void OnCountdownTimerUpdated(CountdownTimer timer)
	{
		if (timer.IsTimerEnded())
		{
			UpdateCraftContent();
		}
		else
		{
			UpdateTimerLabel();
		}
	}
}
