/*
 * Plays a story as a series of full-screen sprites that fade in one at a time, moving on each time
 * the player clicks. SetStoryType loads the pages for a story type, hides any extra sprite slots
 * and shows the first page. After each fade, clicks are ignored until m_clickDelay has passed.
 * After the last page fades out, it either starts the following story type or raises
 * OnStoryEndedCallback. Disabling the object drops the loaded sprites and unloads unused assets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class StoryController : MonoBehaviour
{

	/// <summary>
	/// Raised once the last page has faded out and no further story follows.
	/// </summary>
	public delegate void OnStoryMenuEnded(StoryController story);
	public event OnStoryMenuEnded OnStoryEndedCallback;

	private const int MAIN_STORY_PAGES = 4;
	private const int GUILD_STORY_PAGES = 3;

	public List<SpriteRenderer> m_spriteList;

	public float m_fadeDuration = 0.4f;
	public float m_clickDelay = 1.2f;

	/// <summary>
	/// Index of the page now shown; -1 before the first page.
	/// </summary>
	private int m_index;
	/// <summary>
	/// Set false on each page turn and true again by EnableInputCoroutine, so one click turns one
	/// page.
	/// </summary>
	private bool m_enabled;
	private int m_maxPages;
	private STORY_TYPE m_storyType;
	private bool m_showAllStory;

	void OnDisable()
	{
		// Clean up sprites
		for(int i=0; i<m_spriteList.Count; i++)
		{
			m_spriteList[i].sprite = null;
		}
		// Clearing the sprite references first lets this unload the story textures that are no
		// longer used.
		Resources.UnloadUnusedAssets();
	}
	
	// =======================================
	// Main Methods
	// =======================================
	public void Update()
	{
		if(m_enabled)
		{
			if(Input.GetMouseButtonDown(0))
			{
				NextPage();
			}
		}
	}

	/// <summary>
	/// Sets the type of the story.
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="showAllStory">If set to <c>true</c> show all story.</param>
	public void SetStoryType(STORY_TYPE type, bool showAllStory = false)
	{
		m_storyType = type;
		m_showAllStory = showAllStory;

		if(type == STORY_TYPE.GUILD)
		{
			m_maxPages = GUILD_STORY_PAGES;
		}
		else
		{
			m_maxPages = MAIN_STORY_PAGES;
		}

		// Prepare Story Pages
		for(int i=0; i<m_spriteList.Count; i++)
		{
			// Slots past the page count are hidden; m_spriteList needs at least m_maxPages entries
			// or the loop leaves pages unloaded.
			if(i < m_maxPages)
			{
				m_spriteList[i].gameObject.SetActive(true);
				if(type == STORY_TYPE.GUILD)
				{
					m_spriteList[i].sprite = FileUtils.LoadGuildStorySprite(i);
				}
				else
				{
					m_spriteList[i].sprite = FileUtils.LoadMainStorySprite(i);
				}

				// Each page starts fully transparent so NextPage can fade it in.
				UIUtils.SetSpriteRendererOpacity(m_spriteList[i], 0);
			}
			else
			{
				m_spriteList[i].gameObject.SetActive(false);
			}
		}
	
		// Starting at -1 makes the next NextPage call show page 0 with no page to fade out.
		m_index = -1;
		NextPage();
	}
	// =======================================

	private void NextPage()
	{
		m_enabled = false;

		// Example for GUILD (3 pages): m_index goes 0, 1, 2; the fourth call makes it 3, which
		// fades out page 2 and ends the story.
		if(++m_index == m_maxPages)
		{
			// Decided before the fade starts so the completion callback uses the values current at
			// the last click.
			bool isNextStory = m_showAllStory && m_storyType != STORY_TYPE.GUILD;
			DOTweenUtils.FadeOut(m_spriteList[m_index-1], m_fadeDuration).SetEase(Ease.Linear).OnComplete(() => { OnLastSpriteFaded(isNextStory); });
		}
		else
		{
			// On the first page there is no previous page to fade out.
			if(m_index -1 >= 0)
			{
				DOTweenUtils.FadeOut(m_spriteList[m_index-1], m_fadeDuration).SetEase(Ease.Linear);
			}

			DOTweenUtils.FadeIn(m_spriteList[m_index], m_fadeDuration).SetEase(Ease.Linear);
			StartCoroutine(EnableInputCoroutine(m_clickDelay));
		}
	}

	private void OnLastSpriteFaded(bool isNextStory)
	{
		// If this is the end, and there's still a story to present.
		// Example: Main Story -> Guild Story
		if(isNextStory)
		{
			// Moves to the next STORY_TYPE value in enum order; showAllStory resets to false, so
			// the chain continues for one story only.
			m_storyType += 1;
			SetStoryType(m_storyType);
		}
		else
		{
			if(OnStoryEndedCallback != null)
			{
				OnStoryEndedCallback(this);
			}
		}
	}

	/// <summary>
	/// Enable click to move
	/// </summary>
	/// <returns>The input coroutine.</returns>
	/// <param name="delay">Delay.</param>
	private IEnumerator EnableInputCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		m_enabled = true;
	}
}
