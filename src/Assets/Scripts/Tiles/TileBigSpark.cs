/*
 * Spark tile variant of type BIG_SPARK whose sprite follows m_sparkColor from TileSparkBase.
 */
using UnityEngine;

public class TileBigSpark : TileSparkBase {
	protected override void Awake () {
		base.Awake();
		m_type = TILE_TYPE.BIG_SPARK;
	}

	public override void UpdateSprite() {
		m_sprite.SetSprite(GetSpriteName(m_sparkColor));
	}

	/// <summary>
	/// Maps each of five colors to a sprite name. Any other color logs a warning and returns an
	/// empty name.
	/// </summary>
	public static string GetSpriteName(POWER_CARD_COLOR color) {
		switch(color)  {
		case POWER_CARD_COLOR.BLUE: return "tile_spark_blue_b";
		case POWER_CARD_COLOR.GREEN: return "tile_spark_green_b";
		case POWER_CARD_COLOR.PURPLE: return "tile_spark_purple_b";
		case POWER_CARD_COLOR.RED: return "tile_spark_red_b";
		case POWER_CARD_COLOR.YELLOW: return "tile_spark_orange_b";
		default:
			Debug.LogWarning("TileSmallSpark: SpriteName not found!");
			return string.Empty;
		}
	}
}
