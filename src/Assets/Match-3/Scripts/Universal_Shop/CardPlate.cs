/*
 * Runs a card-pack opening where the player drags a stack of plate parts downward until every part
 * locks, after which the plate splits apart and the power cards inside are shown and dismissed one
 * at a time. Update moves the parts from the touch Y, or from an automatic upward drift after an
 * early release, and m_lockedIndex counts how many parts are locked. When that count reaches the
 * number of parts, the RevealCardPlate coroutine slides the halves away and brings in the cards.
 * ShowCardToActiveState raises each card in turn, and NextCardClicked slides it off. SetPlateType
 * and PrepareCardPlate set up the plate before it is touched, and Reset puts the plate parts,
 * cards container and counters back.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class CardPlate : MonoBehaviour
{
	public delegate void CardPlateEndedDelegate();
	public event CardPlateEndedDelegate CardPlateEndedCallback;
	public event CardPlateEndedDelegate CardRevealedCallback;
	public event CardPlateEndedDelegate CardPlatePrepareToRevealCallback;

	public Camera m_camera;
	public PowerCardDetail[] m_cards;
	public HoverEffect[] m_hoverEffects;
	public tk2dBaseSprite[] m_shadowSprites;
	public LockParentAxis[] m_shadowLocks;
	public GameObject m_legendParticlePrefab;

	public tk2dSprite[] m_lefts;
	public tk2dSprite[] m_rights;
	public GameObject m_particleNormalPrefab;
	public GameObject m_particleGoldPrefab;
	public GameObject m_maskingCardPlate;
	public GameObject m_touchArea;
	public tk2dSprite[] m_trackLights;
	public tk2dSprite[] m_glowCardPlates;
	public tk2dSprite[] m_backCardPlates;
	public tk2dTextMesh m_guildChestPointLabel;
	public Collider2D m_touchInput;

	public float m_lockedPos;	//last card plate Y position
	public float m_lockedGap;	// Y gap for second last and above positions
	public float m_automatedSpeed;
	public float m_revealDuration;
	public float m_afterRevealDelay;
	public float m_cardDetailOutY = 150f;
	public float m_revealXGap;
	public float m_cardYGap;
	public float m_pickCardOffset = 30f;
	public float m_swipeTime = 0.2f;
	public float m_swipeMinDistance = 50f;
	public float m_snapDistance;
	public float m_lightFadeDuration = 0.3f;
	public float m_lightDelay = 0.15f;
	public float m_plateGlowDuration = 0.5f;
	public float m_plateGlowOutDuration = 0.25f;
	public float m_shadowOffset = -30f;
	public float m_cardScaledUp = 1.04f;

	const float SLIDE_OUT_DURATION = 0.3f;

	/// <summary>
	/// Five particle objects, one per card slot from m_cards[0] to m_cards[4], created in Awake.
	/// </summary>
	LegendaryCardParticle[] m_legendParticles;


	bool m_isTouchDown;
	/// <summary>
	/// Current drag Y in world units, or a value that Update accumulates on its own while
	/// m_automated is set.
	/// </summary>
	float m_touchY;
	bool m_isTrackLightHidden;
	/// <summary>
	/// Set after an early release so that Update pushes the plate back up without touch input.
	/// </summary>
	bool m_automated;

	/// <summary>
	/// Entry 0 is the rest Y of part 0; each later entry is that part's rest offset from the part
	/// below it. With parts at 0, 40 and 80 the values are 0, 40 and 40.
	/// </summary>
	float[] m_defaultPartsY;
	float m_defaultPartX;
	float m_defaultCardX;

	float m_touchDownTime;

	/// <summary>
	/// Number of parts locked so far, from 0 to m_lefts.Length; it is also the index of the lowest
	/// part that still moves.
	/// </summary>
	int m_lockedIndex;
	float m_lastTouchY;

	// Cards Panel properties
	int m_totalCards;
	int m_currentIndex;

	int m_guildChestPoint;

	Sequence[] m_trackLightTweens;
	Tweener m_shakeTweener;
	GameObject m_particlePrefab;

	void Awake()
	{
		// Captured before any drag so that Reset and the clamps in Update can rebuild the resting
		// stack.
		m_defaultPartsY = new float[m_lefts.Length];
		for(int i = 0; i < m_defaultPartsY.Length; ++i)
		{
			if(i > 0)
			{
				m_defaultPartsY[i] = m_lefts[i].transform.parent.localPosition.y - m_lefts[i-1].transform.parent.localPosition.y;
			}
			else
			{
				m_defaultPartsY[i] = m_lefts[i].transform.parent.localPosition.y;
			}
		}

		// Reads m_cards[0] to m_cards[4], so at least five cards are needed; card 0 gets layer
		// "Card5" and card 4 gets "Card1".
		m_legendParticles = new LegendaryCardParticle[ 5 ];
		for(int p = 0; p < m_legendParticles.Length; ++p)
		{
			GameObject legendParticle = Instantiate(m_legendParticlePrefab, Vector3.zero, Quaternion.identity) as GameObject;
			legendParticle.transform.parent = m_cards[p].transform;
			legendParticle.transform.localPosition = Vector3.zero;
			legendParticle.transform.localScale = Vector3.one;
			LegendaryCardParticle lcp = legendParticle.GetComponent<LegendaryCardParticle>();
			lcp.SetSortingLayer("Card" + (5-p));
			m_legendParticles[p] = lcp;
			legendParticle.gameObject.SetActive(false);
		}

		// Left halves rest at minus this X and right halves at plus this X, as Reset applies.
		m_defaultPartX = Mathf.Abs(m_lefts[0].transform.localPosition.x);
		m_defaultCardX = m_cards[0].transform.parent.localPosition.x;

		m_trackLightTweens = null;
		m_shakeTweener = null;

		m_touchInput = GetComponent<Collider2D>();
	}

	void Update()
	{
		if(m_isTouchDown)
		{
			if(!m_automated)
			{
				m_touchY = m_camera.ScreenToWorldPoint(Input.mousePosition).y;
			}
			else
			{
				// The automatic rise runs at normal speed while parts are still locked, at double
				// speed while part 0 climbs back to 0, and once part 0 is at rest it ends and
				// input is enabled again.
				if(m_lockedIndex != 0)
				{
					m_touchY += m_automatedSpeed * Time.deltaTime;
				}
				else if(m_lefts[0].transform.parent.localPosition.y != 0)
				{
					m_touchY += (m_automatedSpeed * 2) * Time.deltaTime;
				}
				else
				{
					if(m_isTrackLightHidden)
					{
						m_isTrackLightHidden = false;
						RestartTrackLights();
					}
					m_automated = false;
					m_isTouchDown = false;
					SetEnabled(true);
				}
			}

			// Moving up: only unlocked parts translate, each clamped to at most its rest offset
			// above the part below, and part 0 is clamped at 0.
			if(m_touchY > m_lastTouchY)
			{
				float deltaY = m_touchY - m_lastTouchY;
				for(int i = m_lockedIndex; i < m_lefts.Length; ++i)
				{
					m_lefts[i].transform.parent.Translate(0f, deltaY, 0f);

					if(i > 0)
					{
						if( m_lefts[i].transform.parent.localPosition.y >= m_lefts[i-1].transform.parent.localPosition.y + m_defaultPartsY[i] )
						{
							Vector3 newPos = m_lefts[i].transform.parent.localPosition;
							newPos.y = m_lefts[i-1].transform.parent.localPosition.y + m_defaultPartsY[i];
							m_lefts[i].transform.parent.localPosition = newPos;
						}
					}
					else
					{
						if ( m_lefts[i].transform.parent.localPosition.y > 0 )
						{
							Vector3 newPos = m_lefts[i].transform.parent.localPosition;
							newPos.y = 0;
							m_lefts[i].transform.parent.localPosition = newPos;
						}
					}
				}



				// A part unlocks when the lowest moving part reaches its maximum height above the
				// last locked part. With m_lockedGap 20 and m_lockedIndex 3, part 2 sits locked at
				// 60, so part 3 reaching 60 plus its offset unlocks part 2.
				if(m_lockedIndex > 0 && m_lockedIndex < m_lefts.Length)
				{
					if(m_lockedIndex > 1)
					{
						//if over
						if( m_lefts[m_lockedIndex].transform.parent.localPosition.y >= (m_lockedIndex * m_lockedGap) + m_defaultPartsY[m_lockedIndex])
						{
							Vector3 newPos = m_lefts[m_lockedIndex].transform.parent.localPosition;
							newPos.y = (m_lockedIndex * m_lockedGap) + m_defaultPartsY[m_lockedIndex];
							m_lefts[m_lockedIndex].transform.parent.localPosition = newPos;
							m_lockedIndex--;
							AudioManager.Instance.PlaySoundEffect(Audio.CARDPLATE_UNLOCK);
						}
					}
					else
					{
						//if over
						if( m_lefts[m_lockedIndex].transform.parent.localPosition.y >= m_lockedPos + m_defaultPartsY[m_lockedIndex] )
						{
							Vector3 newPos = m_lefts[m_lockedIndex].transform.parent.localPosition;
							newPos.y = m_lockedPos + m_defaultPartsY[m_lockedIndex];
							m_lefts[m_lockedIndex].transform.parent.localPosition = newPos;
							m_lockedIndex = 0;
							AudioManager.Instance.PlaySoundEffect(Audio.CARDPLATE_UNLOCK);
						}
					}
				}
			}
			else if(m_touchY < m_lastTouchY)
			{
				// Moving down: if part 0 is within m_snapDistance of m_lockedPos, the whole stack
				// snaps onto it and the loop stops, so the lock test below passes in the same
				// frame.
				float deltaY = m_touchY - m_lastTouchY;
				for(int i = m_lockedIndex; i < m_lefts.Length; ++i)
				{
					if(i == 0)	//first condition
					{
						float distance = Mathf.Abs(m_lefts[i].transform.parent.localPosition.y - m_lockedPos);
						if(distance <= m_snapDistance)
						{
							Vector3 newPos = m_lefts[i].transform.parent.localPosition;
							newPos.y = m_lockedPos;
							m_lefts[i].transform.parent.localPosition = newPos;
							for(int j = 1; j < m_lefts.Length; ++j)
							{
								Vector3 onTopPos = m_lefts[j-1].transform.parent.localPosition;
								onTopPos.y += m_defaultPartsY[j];
								m_lefts[j].transform.parent.localPosition = onTopPos;
							}
							break;
						}
					}

					m_lefts[i].transform.parent.Translate(0f, deltaY, 0f);
				}

				if(m_lockedIndex < m_lefts.Length)
				{
					// Part k locks at (k+1) times m_lockedGap, the same height the unlock test
					// above checks against, so a drag back up releases parts in reverse order.
					if(m_lockedIndex != 0)
					{
						//last condition
						if( m_lefts[m_lockedIndex].transform.parent.localPosition.y <= (m_lockedIndex + 1) * m_lockedGap )
						{
							Vector3 newPos = m_lefts[m_lockedIndex].transform.parent.localPosition;
							newPos.y = (m_lockedIndex + 1) * m_lockedGap;
							m_lefts[m_lockedIndex].transform.parent.localPosition = newPos;
							// Uses the part index before the increment, so locking part k lights
							// glow sprites 0 to 2k-1.
							GlowCardPlate(m_lockedIndex-1);
							m_lockedIndex++;
							if(m_lockedIndex == m_lefts.Length)
							{
								// The reveal waits for the plate glow to fade in and out, plus 0.2
								// seconds.
								StartCoroutine(RevealCardPlate(m_plateGlowDuration + m_plateGlowOutDuration + 0.2f));
							}
							PlayLockCardPlateFX();
						}
					}
					else
					{
						//last condition
						if( m_lefts[m_lockedIndex].transform.parent.localPosition.y <= m_lockedPos )
						{
							Vector3 newPos = m_lefts[m_lockedIndex].transform.parent.localPosition;
							newPos.y = m_lockedPos;
							m_lefts[m_lockedIndex].transform.parent.localPosition = newPos;
							m_lockedIndex = 1;
							// The track lights stop once the first part locks;
							// m_isTrackLightHidden makes the automatic rise restart them.
							HideTrackLights();
							PlayLockCardPlateFX();
						}
					}
				}
			}

			m_lastTouchY = m_touchY;
		}
	}

	public void SetEnabled(bool enabled)
	{
		m_touchInput.enabled = enabled;
	}

	public void SetPowerCardDetail(PowerCardData data, int index)
	{
		m_cards[index].gameObject.SetActive(true);
		SetCardPosition(m_cards[index], index);
		m_cards[index].SetDetails(data);

		string shadow = "card_shadow";
		if(data.m_rarity == POWER_CARD_RARITY.LEGENDARY)
		{
			shadow = "card_legen_shadow";
		}
		m_shadowSprites[index].SetSprite(shadow);
	}

	/// <summary>
	/// Sorts the caller's list in place before assigning cards to slots, so a card's slot index
	/// depends on its rarity order. The point label text uses the plural key for values above 1 and
	/// stays hidden until the reveal.
	/// </summary>
	public void PrepareCardPlate(System.Collections.Generic.List<PowerCardData> cards, int guildChestPoint = 0)
	{
		m_guildChestPoint = guildChestPoint;
		if(guildChestPoint > 0)
		{
			string text = string.Empty;
			if(guildChestPoint > 1)
			{
				text = string.Format("{0} {1}", guildChestPoint, Language.Get("ui_guild_card_points_earned"));
			}
			else
			{
				text = string.Format("{0} {1}", guildChestPoint, Language.Get("ui_guild_card_point_earned"));
			}
			m_guildChestPointLabel.text = text;
		}

		m_guildChestPointLabel.gameObject.SetActive(false);

		m_totalCards = cards.Count;
		ResetCardsPosition();
		// The cards container stays hidden until RevealCardPlate turns it back on.
		m_cards[0].transform.parent.gameObject.SetActive(false);

		cards.Sort(PowerCardData.SortByRarity(true));
		// Set Power Card Details
		for(int i = 0; i < cards.Count; ++i)
		{
			SetPowerCardDetail(cards[i], i);
		}
	}

	public IEnumerator RevealCardPlate(float delay)
	{
		// Input is disabled for the rest of the sequence; the next interaction comes through the
		// touch area that OnCardBecomeActive turns on.
		SetEnabled(false);

		if(CardPlatePrepareToRevealCallback != null)
			CardPlatePrepareToRevealCallback();

		yield return new WaitForSeconds(delay);

		m_maskingCardPlate.SetActive(false);
		m_cards[0].transform.parent.gameObject.SetActive(true);
		m_lockedIndex = 0;
		m_isTouchDown = false;
		AudioManager.Instance.PlaySoundEffect(Audio.CARDPLATE_REVEAL);

		if(m_guildChestPoint > 0)
		{
			m_guildChestPointLabel.gameObject.SetActive(true);
			Vector3 posY = m_guildChestPointLabel.transform.localPosition;
			Vector3 newPos = posY;
			newPos.y -= 100f;
			m_guildChestPointLabel.transform.localPosition = newPos;
			m_guildChestPointLabel.transform.DOLocalMoveY(posY.y, 0.25f);
			UIUtils.SetLabelOpacity(m_guildChestPointLabel, 0f);
			DOTweenUtils.FadeIn(m_guildChestPointLabel, 0.25f).SetEase(Ease.Linear);
		}
			

		for(int i = 0; i < m_lefts.Length; ++i)
		{
			// Each half first bounces outward by m_revealXGap, then, after m_afterRevealDelay,
			// slides off to plus or minus 500. OnStart is attached to every left half, so the
			// release sound plays once per part.
			m_lefts[i].transform.DOLocalMoveX(m_lefts[i].transform.localPosition.x - m_revealXGap, m_revealDuration)
				.SetEase(Ease.OutBounce);
			m_rights[i].transform.DOLocalMoveX(m_rights[i].transform.localPosition.x + m_revealXGap, m_revealDuration)
				.SetEase(Ease.OutBounce);

			m_lefts[i].transform.DOLocalMoveX(-500f, m_revealDuration).SetEase(Ease.OutQuad).SetDelay(m_afterRevealDelay + m_revealDuration).OnStart(
				() =>
				{
					OnCardPrepareToRelease();
				});

			m_rights[i].transform.DOLocalMoveX(500f, m_revealDuration).SetEase(Ease.OutQuad).SetDelay(m_afterRevealDelay + m_revealDuration);
		}
		// Uses the same delay as the halves, so the cards slide to the centre as the plate leaves;
		// the first card is raised when this tween ends.
		m_cards[0].transform.parent.DOLocalMoveX(0f, m_revealDuration)
			.SetEase(Ease.OutQuad).SetDelay(m_afterRevealDelay + m_revealDuration).OnComplete(
			() =>
			{
				OnCardsRevealed();
			});

		// Only delays the end of the coroutine and moves nothing.
		yield return new WaitForSeconds(m_revealDuration * 0.32f);
	}

	public void ShowTrackLights()
	{
		m_trackLights[0].transform.parent.gameObject.SetActive(true);
		// The sequences are built once and kept with SetAutoKill(false) so that later calls can
		// restart them.
		if(m_trackLightTweens == null)
		{
			m_trackLightTweens = new Sequence[m_trackLights.Length];

			for(int i = 0; i < m_trackLights.Length; ++i)
			{
				tk2dSprite trackLight = m_trackLights[i];
				Sequence s = DOTween.Sequence();
				s.SetAutoKill(false);
				// The last light finishes last, so its OnComplete restarts every sequence together
				// and the chase loops in step.
				if(i == m_trackLights.Length-1)
					s.OnComplete(
						() =>
						{
							RestartTrackLights();
						}
					);

				Color targetColor = trackLight.color;
				targetColor.a = 0f;
				trackLight.color = targetColor;
				targetColor.a = 1f;

				// Light i fades in after i times m_lightDelay, then fades out; with a delay of
				// 0.15, light 2 starts at 0.3 seconds.
				s.Append(DOTween.To(()=>trackLight.color, x=>trackLight.color = x, targetColor, m_lightFadeDuration).SetEase(Ease.Linear).SetDelay(i * m_lightDelay));

				targetColor.a = 0f;
				s.Append(DOTween.To(()=>trackLight.color, x=>trackLight.color = x, targetColor, m_lightFadeDuration).SetEase(Ease.Linear));
				s.Play();
				m_trackLightTweens[i] = s;
			}
		}
		else
		{
			RestartTrackLights();
		}
	}

	/// <summary>
	/// Uses the sequences that ShowTrackLights built.
	/// </summary>
	private void RestartTrackLights()
	{
		for(int i = 0; i < m_trackLightTweens.Length; ++i)
		{
			m_trackLightTweens[i].Restart(true,-1f);
			m_trackLightTweens[i].Play();
		}
	}

	public void HideTrackLights()
	{
		m_isTrackLightHidden = true;
		for(int i = 0; i < m_trackLights.Length; ++i)
		{
			if(m_trackLights[i] != null)
			{
				if(m_trackLightTweens != null)
				{
					m_trackLightTweens[i].Pause();
				}
				Color color = m_trackLights[i].color;
				color.a = 0f;
				m_trackLights[i].color = color;
			}
		}
	}

	void GlowCardPlate(int part)
	{
		// Two glow sprites belong to each part, and every sprite up to this part flashes, so part
		// 2 lights sprites 5 down to 0.
		int lock1 = part * 2;
		int lock2 = lock1 + 1;
		for(int i = lock2; i >= 0; i--)
		{
			tk2dSprite glow = m_glowCardPlates[i];
			Color targetColor = m_glowCardPlates[i].color;
			targetColor.a = 0f;
			m_glowCardPlates[i].color = targetColor;
			targetColor.a = 1f;
			DOTween.To(()=>glow.color, x=>glow.color = x, targetColor, m_plateGlowDuration).SetEase(Ease.OutQuad);

			targetColor.a = 0f;
			// Both tweens act on the same colour; the fade-out starts only once the fade-in has
			// finished.
			DOTween.To(()=>glow.color, x=>glow.color = x, targetColor, m_plateGlowOutDuration).SetDelay(m_plateGlowDuration).SetEase(Ease.Linear);
		}
	}

	void PlayLockCardPlateFX()
	{
		// A shake still running is completed first so that repeated locks do not stack camera
		// offsets.
		if(m_shakeTweener != null && m_shakeTweener.IsPlaying())
			m_shakeTweener.Complete();

		// Called after m_lockedIndex has gone up, so locking part k drops the particle at back
		// part k-1, and locking part 0 drops none. m_particlePrefab comes from SetPlateType.
		int backPartIndex = m_lockedIndex-2;
		if(backPartIndex >= 0)
		{
			GameObject ps = CFX_SpawnSystem.GetNextObject(m_particlePrefab, true);
			Vector3 pos = m_glowCardPlates[backPartIndex*2].transform.position;
			pos.y -= 20f;
			ps.transform.position = pos;
		}

		Vector2 shakeInfo = new Vector2 (14f, 0f);

		m_shakeTweener = m_camera.DOShakePosition(0.05f, shakeInfo, 30, 5f, true);

		AudioManager.Instance.PlaySoundEffect(Audio.CARDPLATE_LOCK);
	}

	public void Reset()
	{
		m_trackLights[0].transform.parent.gameObject.SetActive(false);
		m_maskingCardPlate.SetActive(true);
		m_touchArea.SetActive(false);
		m_lockedIndex = 0;
		m_totalCards = 0;
		m_currentIndex = 0;
		m_isTouchDown = false;
		m_automated = false;

		// Only X is restored for the cards container; its Y is left as it is.
		Vector3 pos = m_cards[0].transform.parent.localPosition;
		pos.x = m_defaultCardX;
		m_cards[0].transform.parent.localPosition = pos;
		for(int i = 0; i < m_lefts.Length; ++i)
		{
			Vector3 leftPos = m_lefts[i].transform.localPosition;
			Vector3 rightPos = m_rights[i].transform.localPosition;

			leftPos.x = -m_defaultPartX;
			rightPos.x = m_defaultPartX;

			m_lefts[i].transform.localPosition = leftPos;
			m_rights[i].transform.localPosition = rightPos;

			Vector3 leftPartPos = m_lefts[i].transform.parent.localPosition;
			Vector3 rightPartPos = m_rights[i].transform.parent.localPosition;
			// Left and right parents both take their Y from the left chain, so each pair stays
			// level.
			if(i > 0)
			{
				leftPartPos.y = m_lefts[i-1].transform.parent.localPosition.y + m_defaultPartsY[i];
				rightPartPos.y = m_lefts[i-1].transform.parent.localPosition.y + m_defaultPartsY[i];
			}
			else
			{
				leftPartPos.y = 0;
				rightPartPos.y = 0;
			}
			m_lefts[i].transform.parent.localPosition = leftPartPos;
			m_rights[i].transform.parent.localPosition = rightPartPos;
		}
	}

	public void OnCardPlateDown(tk2dUIItem item)
	{
		// Presses are ignored during the automatic rise, which also has the collider disabled.
		if(!m_automated)
		{
			m_lastTouchY = m_camera.ScreenToWorldPoint(Input.mousePosition).y;
			m_isTouchDown = true;
			AudioManager.Instance.PlaySoundEffect(Audio.CARDPLATE_TOUCH);
		}
	}

	public void OnCardPlateReleased(tk2dUIItem item)
	{
		// An early release sends the plate back up automatically. Both Y values are zeroed so that
		// the rise is driven only by the speed that Update adds.
		if(m_lockedIndex != m_lefts.Length)
		{
			m_automated = true;
			m_touchY = 0f;
			m_lastTouchY = 0f;
			SetEnabled(false);
		}
		else
			m_isTouchDown = false;
	}

	public void SetPlateType(int count, bool isLegendary)
	{
		CARD_PLATE_TYPE type = CARD_PLATE_TYPE.SMALL_PACK;
		// Any count other than 3 or 5 gives a small pack; a social pack is reachable only through
		// the enum overload.
		if(count == 3) //Rare
		{
			type = CARD_PLATE_TYPE.RARE_PACK;
		}
		else if(count == 5) //Supreme
		{
			type = CARD_PLATE_TYPE.SUPREME_PACK;
		}
		SetPlateType(type, isLegendary);
	}

	public void SetPlateType(CARD_PLATE_TYPE pack, bool isLegendary)
	{
		string plateTypeChar = string.Empty;
		string trackLightSP = string.Empty;
		string backPartsSP = string.Empty;
		// The legendary flag overrides the pack type. An unknown pack logs a warning and leaves
		// the letter empty.
		if(!isLegendary)
		{
			switch(pack)
			{
			case CARD_PLATE_TYPE.SOCIAL_PACK:
				plateTypeChar = "a";
				break;
			case CARD_PLATE_TYPE.SMALL_PACK:
				plateTypeChar = "b";
				break;
			case CARD_PLATE_TYPE.RARE_PACK:
				plateTypeChar = "c";
				break;
			case CARD_PLATE_TYPE.SUPREME_PACK:
				plateTypeChar = "d";
				break;
			default:
				Debug.LogWarning("CARD PLATE TYPE cannot be NULL!");
				break;
			}
			trackLightSP = "cardpack_track_light";
			backPartsSP = "cardpack_backpart";
			m_particlePrefab = m_particleNormalPrefab;
		}
		else //Legendary
		{
			plateTypeChar = "legend";
			trackLightSP = "cardpack_legend_track_light";
			backPartsSP = "cardpack_legend_backpart";
			m_particlePrefab = m_particleGoldPrefab;
		}

		for(int i = 0; i < m_lefts.Length; ++i)
		{
			// Part i uses suffix "0" plus i+1, so part 0 of a small pack is "cardpack_b_01".
			m_lefts[i].SetSprite((string.Format("cardpack_{0}_0{1}", plateTypeChar, i+1)));
			m_rights[i].SetSprite((string.Format("cardpack_{0}_0{1}", plateTypeChar, i+1)));
		}

		for(int i = 0; i < m_backCardPlates.Length; ++i)
		{
			m_backCardPlates[i].SetSprite(backPartsSP);
			m_glowCardPlates[i].SetSprite(backPartsSP + "_glow");
		}

		for(int i = 0; i < m_trackLights.Length; ++i)
		{
			m_trackLights[i].SetSprite(trackLightSP);
		}
	}

	public void NextCardClicked(tk2dUIItem item)
	{
		if(m_currentIndex < m_totalCards)
		{
			bool end = false;
			// end is fixed before the index goes up, so the lambda reports whether this particular
			// card was the last.
			if(m_currentIndex == (m_totalCards - 1))
				end = true;

			// The card flies 1000 units up; only the last card's tween raises
			// CardPlateEndedCallback, and only once it is off screen.
			m_cards[m_currentIndex].transform.DOLocalMoveY(1000, SLIDE_OUT_DURATION).OnComplete(
				()=>
				{
					OnCardLeaveScreen(end);
				});

			m_hoverEffects[m_currentIndex].StopEffect();
			m_legendParticles[m_currentIndex].StopEffect();
			m_shadowLocks[m_currentIndex].Unlock();
			m_currentIndex++;

			if(m_currentIndex < m_totalCards)
			{
				ShowCardToActiveState(m_currentIndex);
			}

			if(end && m_guildChestPoint > 0)
			{
				DOTweenUtils.FadeOut(m_guildChestPointLabel, 0.25f).SetEase(Ease.Linear);
			}
			AudioManager.Instance.PlaySoundEffect(Audio.UI_CARD_DISMISS);
		}
	}

	private void ResetCardsPosition()
	{
		// Cards wait slightly shrunk at 0.95 and are scaled up to m_cardScaledUp when they become
		// active.
		Vector3 scale = new Vector3(0.95f, 0.95f, 0.95f);
		for(int i = 0; i < m_cards.Length; ++i)
		{
			SetCardPosition(m_cards[i], i);
			m_cards[i].transform.localScale = scale;
			m_cards[i].transform.localEulerAngles = Vector3.zero;
			m_cards[i].gameObject.SetActive(false);
			m_shadowSprites[i].transform.localPosition = Vector3.zero;
		}
	}

	private void SetCardPosition(PowerCardDetail card, int index)
	{
		Vector3 pos = card.transform.localPosition;
		// Cards stack upward by m_cardYGap per slot; with a gap of 40, slot 2 sits at 80.
		pos.y = index * m_cardYGap;
		card.transform.localPosition = pos;
	}

	private void ShowCardToActiveState(int index)
	{
		// The touch area stays off while a card is rising, so a dismiss cannot happen mid-tween.
		m_touchArea.gameObject.SetActive(false);
		float duration = 0.4f;
		m_cards[index].transform.DOLocalMoveY(50f, duration).SetRelative().OnComplete(
			()=>
			{
				OnCardBecomeActive(index);
			});

		m_shadowSprites[index].transform.DOLocalMoveY(m_shadowOffset, duration);
		m_shadowLocks[index].Lock();

		// Epic and legendary cards both get the particle effect; the flag passed to ShowEffect is
		// true only for legendary cards.
		if(m_cards[index].PowerCardData.m_rarity == POWER_CARD_RARITY.LEGENDARY ||
			m_cards[index].PowerCardData.m_rarity == POWER_CARD_RARITY.EPIC)
		{
			m_legendParticles[index].gameObject.SetActive(true);
			m_legendParticles[index].ShowEffect(m_cards[index].PowerCardData.m_rarity == POWER_CARD_RARITY.LEGENDARY);
		}

		m_cards[index].transform.DOScale(m_cardScaledUp, duration);

		// The waiting cards drop one gap each, so the next card moves into the bottom slot. With a
		// gap of 40, card 2 moves from 40 to 0 when card 1 rises.
		for(int i = index+1; i < m_totalCards; ++i)
		{
			m_cards[i].transform.DOLocalMoveY(-m_cardYGap, duration).SetRelative();
		}
	}

	private void OnCardLeaveScreen(bool isLast)
	{
		if(isLast && CardPlateEndedCallback != null)
			CardPlateEndedCallback();
	}

	private void OnCardPrepareToRelease()
	{
		AudioManager.Instance.PlaySoundEffect(Audio.CARDPLATE_RELEASE);
	}

	private void OnCardsRevealed()
	{
		ShowCardToActiveState(m_currentIndex);
	}

	private void OnCardBecomeActive(int index)
	{
		// CardRevealedCallback fires once for every card that becomes active, not just once for
		// the whole reveal.
		m_hoverEffects[index].PlayEffect(1.5f, 4.5f, 1.5f, 10f, 30f, 0.25f);
		m_touchArea.gameObject.SetActive(true);

		if(CardRevealedCallback != null)
			CardRevealedCallback();
	}
}
