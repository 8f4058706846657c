/*
 * Reads event-ticket fields from a ParseObject by fixed key. Numbers go through Convert.ToInt32,
 * while strings and lists are cast directly. No method checks that a key exists before reading it.
 */
using System;
using System.Collections.Generic;
using Parse;

public static class EventLevelUtils {
	public static int GetEventTicketPoint(ParseObject obj) {
		return Convert.ToInt32 (obj ["TicketPoint"]);
	}

	public static int GetEventTicketRewardLevel(ParseObject obj) {
		return Convert.ToInt32 (obj ["RewardLevel"]);
	}

	/// <summary>
	/// A direct cast, so the stored value must already be a List&lt;object&gt;; Convert is not used
	/// here.
	/// </summary>
	public static List<object> GetEventTicketCompletedLevelList(ParseObject obj) {
		return (List<object>) obj ["CompletedLevelList"];
	}

	public static List<object> GetEventTicketSpeedBonusLevelList(ParseObject obj) {
		return (List<object>) obj ["SpeedBonusList"];
	}

	public static string GetEventTicketUserId(ParseObject obj) {
		return (string)obj ["UserId"];
	}

	public static string GetEventTicketEventId(ParseObject obj) {
		return (string)obj ["EventId"];
	}
}
