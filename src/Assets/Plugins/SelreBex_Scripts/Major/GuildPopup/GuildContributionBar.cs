/*
 * Draws a guild contribution bar with two clipped sprites sized to the user's and the guild's
 * share of the total. For example, user 20, current 50 and total 200 give widths 0.1 and 0.25 and
 * the label "50/200".
 */
using UnityEngine;

public class GuildContributionBar : MonoBehaviour {

	public tk2dClippedSprite m_userProgress;
	public tk2dClippedSprite m_currentProgress;
	public tk2dTextMesh m_progressLabel;

	private int m_current;
	private int m_total;
	private int m_user;

	public void SetContribution(int user, int current, int total) {

		float userProgressPercent = (float)user / (float)total;
		UIUtils.SetClippedWidth(m_userProgress, userProgressPercent);

		float currentProgressPercent = (float)current / (float)total;
		UIUtils.SetClippedWidth(m_currentProgress, currentProgressPercent);

		m_progressLabel.text = current.ToString() + "/" + total.ToString();
	}
}
