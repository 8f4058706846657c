/*
 * Keeps one game clock: a sync point in UTC plus the unscaled seconds since then, from which every
 * current date is derived. On each whole second, Update runs stamina recovery and checks for a new
 * local day. When the day changes it restarts the next-day timer and raises
 * ServerDateUpdatedCallback. Three CountdownTimer components on the same object count down to the
 * next midnight, the colour map refresh and the guild deck refresh, and their callbacks are
 * re-raised as events. Stamina recovery waits until the main menu is loaded, then credits time
 * spent away once and counts down one point at a time.
 */
using System;
using System.Collections;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
	public delegate void TimeManagerTimeDelegate(float totalSec);
	public delegate void TimeManagerDateDelegate(DateTime date);

	public event TimeManagerTimeDelegate TimeUpdatedCallback;
	public event TimeManagerDateDelegate ServerDateUpdatedCallback;
	public event CountdownTimer.CountdownTimerDelegate NextDayCountdownTimerCallback;
	public event CountdownTimer.CountdownTimerDelegate ColorMapCountdownTimerCallback;
	public event CountdownTimer.CountdownTimerDelegate GuildDeckCountdownTimerCallback;

	private static TimeManager m_instance;

	private DateTime m_syncUTC;
	private double m_elapsedSec;
	private float m_tickTime;
	private DateTime m_lastActiveDate;
	private DateTime m_currentDay;

	private bool m_isStaminaInit;
	private float m_staminaTimer;

	private CountdownTimer m_nextDayTimer;
	private CountdownTimer m_colorMapTimer;
	private CountdownTimer m_guildDeckTimer;

	public static TimeManager Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<TimeManager>();
				if (m_instance == null)
				{
					m_instance = new GameObject("TimeManager").AddComponent<TimeManager>();
				}
			}
			return m_instance;
		}
	}

	void Awake()
	{
		// A second TimeManager in a scene destroys its own object, leaving the first one in
		// charge.
		if (m_instance == null || m_instance == this)
		{
			m_instance = this;

			// The timers are added before SyncTime because SyncTime starts the next-day timer.
			m_nextDayTimer = gameObject.AddComponent<CountdownTimer>();
			m_nextDayTimer.CountdownTimerCallback += OnNextDayTimer;
			m_colorMapTimer = gameObject.AddComponent<CountdownTimer>();
			m_colorMapTimer.CountdownTimerCallback += OnColorMapTimer;
			m_guildDeckTimer = gameObject.AddComponent<CountdownTimer>();
			m_guildDeckTimer.CountdownTimerCallback += OnGuildDeckTimer;
			SyncTime(DateTime.UtcNow);

			DontDestroyOnLoad(gameObject);
			Debug.Log("TimeManager initialized");
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public IEnumerator InitTimeManager(ParseResult r)
	{
		// The Parse server shares this machine's clock.
		SyncTime(DateTime.UtcNow);
		r.IsCompleted = true;
		r.Success = true;
		yield break;
	}

	public void _InitOfflineTimeManager()
	{
		SyncTime(DateTime.UtcNow);
	}

	public void Reset()
	{
		m_isStaminaInit = false;
		m_staminaTimer = 0f;
		// The next-day timer keeps running, and stamina setup runs again on the next tick once the
		// main menu is loaded.
		m_colorMapTimer.Reset(false);
		m_guildDeckTimer.Reset(false);
		UpdateLastActiveDate();
	}

	private void SyncTime(DateTime utc)
	{
		m_syncUTC = utc;
		m_elapsedSec = 0d;
		m_tickTime = 0f;
		m_currentDay = GetCurrentDate().Date;
		m_lastActiveDate = GetCurrentDate();
		m_nextDayTimer.InitTimer(GetCurrentDate(), CreateNextDate(1));
	}

	void Update()
	{
		m_elapsedSec += Time.unscaledDeltaTime;
		m_tickTime += Time.unscaledDeltaTime;

		// A long frame is caught up tick by tick: 3.4 seconds of delta runs three ticks and
		// carries 0.4 forward.
		while (m_tickTime >= 1f)
		{
			m_tickTime -= 1f;
			UpdateStamina();

			DateTime today = GetCurrentDate().Date;
			// The comparison uses the local calendar date, so the day changes at local midnight.
			if (today != m_currentDay)
			{
				m_currentDay = today;
				m_nextDayTimer.InitTimer(GetCurrentDate(), CreateNextDate(1));
				if (ServerDateUpdatedCallback != null)
				{
					ServerDateUpdatedCallback(GetCurrentDate());
				}
			}
		}
	}

	// ---------------- Dates ----------------

	public DateTime GetCurrentUTC()
	{
		// Unscaled delta is used, so the clock keeps pace with real time even when the time scale
		// is changed or set to zero.
		return m_syncUTC.AddSeconds(m_elapsedSec);
	}

	public DateTime GetCurrentDate()
	{
		return GetCurrentUTC().ToLocalTime();
	}

	public DateTime GetLocalDate()
	{
		return DateTime.Now;
	}

	public DateTime GetTodayUTC()
	{
		return GetCurrentUTC().Date;
	}

	public DateTime GetNextDayUTC()
	{
		return GetTodayUTC().AddDays(1);
	}

	public DateTime CreateNextDate(int days)
	{
		return GetCurrentDate().Date.AddDays(days);
	}

	public DayOfWeek GetDayOfWeek()
	{
		return GetCurrentDate().DayOfWeek;
	}

	public DateTime GetLastActiveDate()
	{
		return m_lastActiveDate;
	}

	public void UpdateLastActiveDate()
	{
		m_lastActiveDate = GetCurrentDate();
	}

	public int CalculateDaysToTargetDate(DateTime target)
	{
		// The clock matches the target's kind: a UTC target uses UTC now, and any other uses local
		// now. Partial days round up and past dates give 0, so 1.2 days left gives 2 and half a
		// day gone gives 0.
		DateTime now = target.Kind == DateTimeKind.Utc ? GetCurrentUTC() : GetCurrentDate();
		return Math.Max(0, (int)Math.Ceiling(target.Subtract(now).TotalDays));
	}

	public string GetDaysPassedText(DateTime date)
	{
		// Calendar days are counted in local time, so 23:59 yesterday counts as one day ago at
		// 00:01 today.
		int days = (GetCurrentDate().Date - date.ToLocalTime().Date).Days;
		if (days <= 0)
		{
			return Language.Get("ui_today", "Common");
		}
		return string.Format(Language.Get("ui_days_ago", "Common"), days);
	}

	public string GetTimePassedText(DateTime date, bool isUTC)
	{
		// Each unit is truncated: 90 minutes is past one hour but under a day, so the hours text
		// receives 1.
		TimeSpan span = (isUTC ? GetCurrentUTC() : GetCurrentDate()).Subtract(date);
		if (span.TotalMinutes < 1)
		{
			return Language.Get("ui_just_now", "Common");
		}
		if (span.TotalHours < 1)
		{
			return string.Format(Language.Get("ui_mins_ago", "Common"), (int)span.TotalMinutes);
		}
		if (span.TotalDays < 1)
		{
			return string.Format(Language.Get("ui_hours_ago", "Common"), (int)span.TotalHours);
		}
		return string.Format(Language.Get("ui_days_ago", "Common"), (int)span.TotalDays);
	}

	public static string ConvertToFullDateTimeString(DateTime date, bool isUTC)
	{
		if (isUTC)
		{
			date = date.ToLocalTime();
		}
		// The format is a two-digit day, a short month name from the current culture, a four-digit
		// year and 24-hour time.
		return date.ToString("dd MMM yyyy HH:mm");
	}

	private static DateTime ToLocal(DateTime date)
	{
		// Local and unspecified dates are returned as they are.
		return date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
	}

	// ---------------- Timers ----------------

	public CountdownTimer GetNextDayTimer()
	{
		return m_nextDayTimer;
	}

	public CountdownTimer GetColorMapTimer()
	{
		return m_colorMapTimer;
	}

	public CountdownTimer GetGuildDeckTimer()
	{
		return m_guildDeckTimer;
	}

	public void InitColorMapTimer()
	{
		DateTime date;
		if (ParseManager.Instance.IsColorPlanetCompleted() && ParseManager.Instance.GetLastCompletedColorPlanetDate(out date))
		{
			// The timer counts to COLOR_WORLD_REFRESH_TIME minutes after the last completed colour
			// planet; without such a date it is reset.
			m_colorMapTimer.InitTimer(GetCurrentDate(), ToLocal(date).AddMinutes(Global.GameData.COLOR_WORLD_REFRESH_TIME));
		}
		else
		{
			m_colorMapTimer.Reset(false);
		}
	}

	public void InitGuildDeckTimer()
	{
		DateTime date;
		if (ParseManager.Instance.GetGuildDeckRefreshTime(out date))
		{
			m_guildDeckTimer.InitTimer(GetCurrentDate(), ToLocal(date));
		}
		else
		{
			m_guildDeckTimer.Reset(false);
		}
	}

	private void OnNextDayTimer(CountdownTimer timer)
	{
		if (NextDayCountdownTimerCallback != null)
		{
			NextDayCountdownTimerCallback(timer);
		}
	}

	private void OnColorMapTimer(CountdownTimer timer)
	{
		if (ColorMapCountdownTimerCallback != null)
		{
			ColorMapCountdownTimerCallback(timer);
		}
	}

	private void OnGuildDeckTimer(CountdownTimer timer)
	{
		if (GuildDeckCountdownTimerCallback != null)
		{
			GuildDeckCountdownTimerCallback(timer);
		}
	}

	// ---------------- Stamina ----------------

	private float StaminaRecoverSec
	{
		get { return Global.GameData.STAMINA_RECOVER_TIME * 60f; }
	}

	// Seconds left until the next stamina point; 0 when stamina is full.
	public float GetStaminaTimer()
	{
		if (ParseManager.Instance.GetStamina() >= ParseManager.Instance.GetMaxStamina())
		{
			return 0f;
		}
		// A spent timer is refilled with a full period here, so reading the timer can change it.
		if (m_staminaTimer <= 0f)
		{
			m_staminaTimer = StaminaRecoverSec;
		}
		return m_staminaTimer;
	}

	private void UpdateStamina()
	{
		if (!m_isStaminaInit)
		{
			// Nothing happens before the main menu scene is loaded. RestoreOfflineStamina then
			// runs once at first and again after each Reset.
			if (LoadingManager.Instance == null || LoadingManager.Instance.LoadedScene != SCENE_TYPE.MAIN_MENU_SCENE)
			{
				return;
			}
			m_isStaminaInit = true;
			RestoreOfflineStamina();
		}

		ParseManager pm = ParseManager.Instance;
		if (pm.GetStamina() >= pm.GetMaxStamina())
		{
			m_staminaTimer = 0f;
			return;
		}

		// The timer loses one second per tick. When it runs out, a full period starts and one
		// point goes to ParseManager.SetStamina.
		m_staminaTimer = GetStaminaTimer() - 1f;
		if (m_staminaTimer <= 0f)
		{
			m_staminaTimer = StaminaRecoverSec;
			pm.SetStamina(1, true);
		}

		if (TimeUpdatedCallback != null)
		{
			TimeUpdatedCallback(GetStaminaTimer());
		}
	}

	private void RestoreOfflineStamina()
	{
		ParseManager pm = ParseManager.Instance;
		DateTime savedDate;
		if (pm.GetStamina() >= pm.GetMaxStamina() || !pm.GetLastStaminaSavedDate(out savedDate))
		{
			return;
		}

		float timer = pm.GetLastStaminaTimer();
		// This is the number of seconds since stamina was last saved, with a saved UTC date moved
		// to local time to match the clock.
		float passed = (float)GetCurrentDate().Subtract(ToLocal(savedDate)).TotalSeconds;
		if (timer <= 0f)
		{
			timer = StaminaRecoverSec;
		}

		if (passed < timer)
		{
			// If the time away is shorter than the saved timer, no point is gained and the timer
			// resumes with the rest: 120 saved and 50 away leaves 70.
			m_staminaTimer = timer - passed;
			return;
		}

		// With a 300-second period, a saved timer of 120 and 1000 seconds away, 880 seconds remain
		// after the first point. That gives 1 + 2 = 3 points, and 300 - 280 = 20 seconds until the
		// next one.
		passed -= timer;
		int gained = 1 + (int)(passed / StaminaRecoverSec);
		m_staminaTimer = StaminaRecoverSec - (passed % StaminaRecoverSec);
		pm.SetStamina(gained, true);
		Debug.Log("Stamina restored while away: " + gained);
	}
}
