/*
 * Shows how many small and big color sparks the player holds for each of five colors, as
 * "x"-prefixed counts read from ParseManager. The labels are filled once when the component
 * starts, and again whenever UpdateColorSparksLabel is called after the counts change.
 */
using UnityEngine;

public class ColorSparkUI : MonoBehaviour
{

	public tk2dTextMesh m_redSmallSparks;
	public tk2dTextMesh m_redBigSparks;

	public tk2dTextMesh m_blueSmallSparks;
	public tk2dTextMesh m_blueBigSparks;

	public tk2dTextMesh m_greenSmallSparks;
	public tk2dTextMesh m_greenBigSparks;

	public tk2dTextMesh m_purpleSmallSparks;
	public tk2dTextMesh m_purpleBigSparks;

	public tk2dTextMesh m_orangeSmallSparks;
	public tk2dTextMesh m_orangeBigSparks;

	void Start()
	{
		UpdateColorSparksLabel();
	}

	// =======================================
	// Main Methods
	// =======================================
	public void UpdateColorSparksLabel()
	{

		m_redSmallSparks.text = "x" + ParseManager.Instance.GetSmallColorSparks(POWER_CARD_COLOR.RED);
		m_greenSmallSparks.text = "x" + ParseManager.Instance.GetSmallColorSparks(POWER_CARD_COLOR.GREEN);
		m_blueSmallSparks.text = "x" + ParseManager.Instance.GetSmallColorSparks(POWER_CARD_COLOR.BLUE);
		m_purpleSmallSparks.text = "x" + ParseManager.Instance.GetSmallColorSparks(POWER_CARD_COLOR.PURPLE);
		// The orange labels show the counts for POWER_CARD_COLOR.YELLOW.
		m_orangeSmallSparks.text = "x" + ParseManager.Instance.GetSmallColorSparks(POWER_CARD_COLOR.YELLOW);

		m_redBigSparks.text = "x" + ParseManager.Instance.GetBigColorSparks(POWER_CARD_COLOR.RED);
		m_greenBigSparks.text = "x" + ParseManager.Instance.GetBigColorSparks(POWER_CARD_COLOR.GREEN);
		m_blueBigSparks.text = "x" + ParseManager.Instance.GetBigColorSparks(POWER_CARD_COLOR.BLUE);
		m_purpleBigSparks.text = "x" + ParseManager.Instance.GetBigColorSparks(POWER_CARD_COLOR.PURPLE);
		m_orangeBigSparks.text = "x" + ParseManager.Instance.GetBigColorSparks(POWER_CARD_COLOR.YELLOW);
	}
}
