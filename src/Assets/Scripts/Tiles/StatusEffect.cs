// A status on a tile for a number of turns (a negative duration lasts until removed).
public class StatusEffect
{
	private STATUS_EFFECT_TYPE m_type;
	private int m_duration;
	private int m_value;
	private PowerAttBase m_owner;

	public StatusEffect(STATUS_EFFECT_TYPE type, int duration, int value = 0)
	{
		m_type = type;
		m_duration = duration;
		m_value = value;
		m_owner = null;
	}

	public STATUS_EFFECT_TYPE StatusEffectType
	{
		get { return m_type; }
	}

	public int Duration
	{
		get { return m_duration; }
	}

	public bool IsInfinite
	{
		get { return m_duration < 0; }
	}

	public int Value
	{
		get { return m_value; }
	}

	public PowerAttBase Owner
	{
		get { return m_owner; }
	}

	public void SetOwner(PowerAttBase owner)
	{
		m_owner = owner;
	}

	public void Step()
	{
		if (m_duration > 0)
		{
			m_duration--;
		}
	}
}
