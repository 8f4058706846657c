/*
 * Android side of the game-services wrapper. It offers an optional auto login at setup and a
 * login-attempt limit saved in PlayerPrefs. A leaderboard request logs in first when the player is
 * not yet signed in.
 */
using System;
using UnityEngine;

// Google Play game services through Unity's Social API; the platform signs the player in (or not).
public class GServiceAndroid : GServiceBase
{
	private const string LOGIN_ATTEMPT_KEY = "gservice_login_attempt";

	public override void setupClient()
	{
		if (GServiceSetting.isLogging)
		{
			Debug.Log("GServiceAndroid setupClient, auto login: " + GServiceSetting.isAutoLogin);
		}

		if (GServiceSetting.isAutoLogin)
		{
			connect(null);
		}
	}

	public override void showLeaderBoardUI(string _id)
	{
		if (isLogined)
		{
			Social.ShowLeaderboardUI();
		}
		else
		{
			m_leaderboardId = _id;
			connect(null, true);
			m_loginAction = 2;
		}
	}

	/// <summary>
	/// A forced login resets the counter and always passes. Otherwise, with loginAttempt 3, stored
	/// counts 0, 1 and 2 pass and raise the count. At 3, every further unforced attempt is refused
	/// until a successful login resets the counter.
	/// </summary>
	protected override bool checkMaxAttemptLimit(bool _force)
	{
		if (_force)
		{
			PlayerPrefs.SetInt(LOGIN_ATTEMPT_KEY, 0);
			return true;
		}

		int attempts = PlayerPrefs.GetInt(LOGIN_ATTEMPT_KEY, 0);
		if (attempts >= GServiceSetting.loginAttempt)
		{
			return false;
		}
		PlayerPrefs.SetInt(LOGIN_ATTEMPT_KEY, attempts + 1);
		return true;
	}

	protected override void onLoginResult(bool _success)
	{
		if (_success)
		{
			PlayerPrefs.SetInt(LOGIN_ATTEMPT_KEY, 0);
		}
		base.onLoginResult(_success);
	}

	public override void logout(Action<GSCode> _callback)
	{
		base.logout(_callback);
		if (_callback != null)
		{
			_callback(GSCode.SUCCESS);
		}
	}
}
