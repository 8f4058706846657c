/*
 * Extends a planet button into a hub that also controls the follow-up planets reachable from it.
 * UpdatePlanetUICore refreshes every next planet from ParseManager's unlock and completion state
 * and the speed reward count, then sets this planet's own shield and aliens. HideOtherPlanet and
 * ShowOtherPlanet toggle one next planet chosen by difficulty; showing flies it out from this
 * planet and reveals its aura once the move has finished. m_planetAuraList is indexed in step with
 * m_nextPlanetList, so both lists need the same length and order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class PlanetUICore : PlanetUI
{
    /// <summary>
    /// Length of the fly-out move in ShowOtherPlanet and also the wait before that planet's aura
    /// and shield are set.
    /// </summary>
    private const float m_duration = 0.5f;

    public List<PlanetUI> m_nextPlanetList;
    public List<tk2dSpriteAnimator> m_planetAuraList;

    public void UpdatePlanetUICore(List<string> alienList)
    {
        // 다음 행성들을 업데이트 한다.
        for(int i = 0; i < m_nextPlanetList.Count; i++)
        {
            // Locked next planets are hidden together with their aura and aliens; unlocked ones
            // are shown, and their shield and aliens are decided below.
            if (ParseManager.Instance.IsZoneUnlocked(m_nextPlanetList[i].m_zone, m_nextPlanetList[i].m_difficulty))
            {
                m_nextPlanetList[i].gameObject.SetActive(true);
                m_planetAuraList[i].gameObject.SetActive(true);
                m_planetAuraList[i].Play();

                // The shield stays up until the total speed rewards reach the planet's parallel
                // unlock count; with a count of 5, three rewards show the shield and five hide it.
                if (ParseManager.Instance.GetTotalSpeedRewardsCount() >= Global.GameData.GetParallelUnlockCount(m_nextPlanetList[i].m_zone, m_nextPlanetList[i].m_difficulty))
                {
                    m_nextPlanetList[i].HideShield();
                }
                else
                {
                    m_nextPlanetList[i].ShowShield();
                }

                if(ParseManager.Instance.IsZoneCompleted(m_nextPlanetList[i].m_zone, m_nextPlanetList[i].m_difficulty))
                {
                    m_nextPlanetList[i].ShowAliensJump(alienList);
                }
                else
                {
                    m_nextPlanetList[i].HideAliensJump();
                }
            }
            else
            {
                m_nextPlanetList[i].HideAliensJump();
                m_nextPlanetList[i].gameObject.SetActive(false);
                m_planetAuraList[i].gameObject.SetActive(false);
                m_planetAuraList[i].Stop();
            }
        }

        // A __LOCKED__ zone never shows a shield; any other zone shows it until its NORMAL
        // difficulty is unlocked, whatever this planet's own m_difficulty is.
        if(m_zone != ZONE_TYPE.__LOCKED__)
        {
            if(!ParseManager.Instance.IsZoneUnlocked(m_zone, ZONE_DIFFICULTY_TYPE.NORMAL))
            {
                ShowShield();
            }
            else
            {
                HideShield();
            }
        }
        else
        {
            HideShield();
        }

        // This planet's own aliens depend on completion of its own zone and difficulty.
        if(ParseManager.Instance.IsZoneCompleted(m_zone, m_difficulty))
        {
            ShowAliensJump(alienList);
        }
        else
        {
            HideAliensJump();
        }
    }

    /// <summary>
    /// Only the first next planet with that difficulty is hidden; if none matches, nothing changes.
    /// </summary>
    public void HideOtherPlanet(ZONE_DIFFICULTY_TYPE type)
    {
        for(int i = 0; i < m_nextPlanetList.Count; i++)
        {
            if(m_nextPlanetList[i].m_difficulty == type)
            {
                m_nextPlanetList[i].gameObject.SetActive(false);
                m_planetAuraList[i].gameObject.SetActive(false);
                m_planetAuraList[i].Stop();
                break;
            }
        }
    }

    public void ShowOtherPlanet(ZONE_DIFFICULTY_TYPE type)
    {
        int sourceIndex = -1;

        for (int i = 0; i < m_nextPlanetList.Count; i++)
        {
            if (m_nextPlanetList[i].m_difficulty == type)
            {
                sourceIndex = i;
                break;
            }
        }

        if(sourceIndex >=0 )
        {
            // The target position is captured before the planet is moved onto this hub's local
            // position, and it then tweens back there linearly.
            Vector3 originLoc = m_nextPlanetList[sourceIndex].transform.localPosition;
            m_nextPlanetList[sourceIndex].gameObject.SetActive(true);
            m_nextPlanetList[sourceIndex].transform.localPosition = transform.localPosition;
            m_nextPlanetList[sourceIndex].transform.DOLocalMove(originLoc, m_duration).SetEase(Ease.Linear);
            // The shield is hidden during the flight, and ShowPlanetAura sets the proper shield
            // state once the flight ends.
            m_nextPlanetList[sourceIndex].HideShield();

            StartCoroutine(ShowPlanetAura(sourceIndex, m_duration));
        }
    }

    /// <summary>
    /// Checks this planet first, then the first next planet with a matching difficulty; when
    /// nothing matches it logs an error and returns null, so callers must handle null.
    /// </summary>
    public tk2dUIItem GetButton(ZONE_DIFFICULTY_TYPE type)
    {
        if(m_difficulty == type)
        {
            return GetButton();
        }

        for (int i = 0; i < m_nextPlanetList.Count; i++)
        {
            if (m_nextPlanetList[i].m_difficulty == type)
            {
                return m_nextPlanetList[i].GetButton();
            }
        }

        Debug.LogError("Planet button not found!");
        return null;
    }

    IEnumerator ShowPlanetAura(int index, float delay)
    {
        yield return new WaitForSeconds(delay);

        // Same shield rule as in UpdatePlanetUICore, applied only after the fly-out delay.
        if (ParseManager.Instance.GetTotalSpeedRewardsCount() >= Global.GameData.GetParallelUnlockCount(m_nextPlanetList[index].m_zone, m_nextPlanetList[index].m_difficulty))
        {
            m_nextPlanetList[index].HideShield();
        }
        else
        {
            m_nextPlanetList[index].ShowShield();
        }

        m_planetAuraList[index].gameObject.SetActive(true);
        m_planetAuraList[index].Play();

        // The aura fades in over 0.3 s after it starts playing.
        DOTweenUtils.FadeIn(m_planetAuraList[index].Sprite, 0.3f, false, 1f);
    }

    /// <summary>
    /// Hides this planet's shield and shows every next planet with its aura and no shield; nothing
    /// at all happens when this planet has no shield light sprite.
    /// </summary>
    public void _UnlockAll()
    {
        if(m_shieldLightSprite == null)
        {
            return;
        }

        m_shieldSprite.gameObject.SetActive(false);
        m_shieldLightSprite.gameObject.SetActive(false);

        for (int i = 0; i < m_nextPlanetList.Count; i++)
        {
            m_nextPlanetList[i].gameObject.SetActive(true);
            m_nextPlanetList[i].HideShield();
            m_planetAuraList[i].gameObject.SetActive(true);
            m_planetAuraList[i].Play();
        }
    }
}
