/*
 * Defines the result objects that Parse coroutines fill in. Each one extends ParseResult, which
 * adds the exception of a faulted task to ResultBase, and carries one payload such as a user, a
 * row, a list of rows, level data, config values or a guild error code. Every Reset calls the base
 * Reset first and then restores its own fields, so one object can be reused across requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse;

using Newtonsoft.Json;

public class ParseGuildResult : ParseResult
{
	/// <summary>
	/// Starts as ERR_UNKNOWN and returns to it on Reset. GetGuildErrorMessage turns it into text
	/// through GuildManager.
	/// </summary>
	public GUILD_ERROR_CODE GuildErrorCode;

	public ParseGuildResult() : base()
	{
		GuildErrorCode = GUILD_ERROR_CODE.ERR_UNKNOWN;
	}

	public string GetGuildErrorMessage()
	{
		return GuildManager.GetGuildErrorMessage(GuildErrorCode);
	}

	public override void Reset ()
	{
		base.Reset ();

		GuildErrorCode = GUILD_ERROR_CODE.ERR_UNKNOWN;
	}
}

public class ParseGuildDictResult : ParseGuildResult
{
	public Dictionary<string, object> Result;

	public ParseGuildDictResult() : base()
	{
		Result = null;
	}
		
	public override void Reset ()
	{
		base.Reset ();

		Result = null;
	}
}

public class ParseGuildQueryResult : ParseGuildResult
{
	public List<ParseObject> ResultList;

	public ParseGuildQueryResult() : base()
	{
		ResultList = new List<ParseObject>();
	}

	public override void Reset ()
	{
		base.Reset ();

		// Reset empties the existing list instead of replacing it, so references held to
		// ResultList stay valid.
		ResultList.Clear();
	}
}

public class ParseUserStatusResult : ParseResult
{
    public USER_STATUS UserStatus;

    /// <summary>
    /// UserStatus is set to NORMAL only by Reset, not by this constructor.
    /// </summary>
    public ParseUserStatusResult() : base()
    {
    }

    public override void Reset()
    {
        base.Reset();

        UserStatus = USER_STATUS.NORMAL;
    }
}

public class ParseMaintenanceResult : ParseResult
{
	public string Version;
	public bool IsMaintenance;

	public ParseMaintenanceResult() : base()
	{
	}

	public override void Reset ()
	{
		base.Reset ();

		Version = string.Empty;
		IsMaintenance = false;
	}
}

public class ParseConfigResult : ParseResult
{
	public string Version;

	public bool IsMaintenanceComing;
	public DateTime MaintenanceDate;
	public DateTime EndMaintenanceDate;

	public bool IsEventRunning;
	public string EventId;
	public DateTime EventStartDate;
	public DateTime EventEndDate;

	public ParseConfigResult() : base()
	{
	}

	public override void Reset ()
	{
		base.Reset ();

		Version = string.Empty;

		IsMaintenanceComing = false;
		// Reset fills all four dates with the current local time and clears the flags, version and
		// event id.
		MaintenanceDate = DateTime.Now;
		EndMaintenanceDate = DateTime.Now;

		IsEventRunning = false;
		EventId = string.Empty;
		EventStartDate = DateTime.Now;
		EventEndDate = DateTime.Now;
	}
}

public class ParseQueryUserResult : ParseResult
{
	public ParseUser User;

	public ParseQueryUserResult() : base()
	{
		User = null;
	}

	public override void Reset ()
	{
		base.Reset ();

		User = null;
	}
}

public class ParseQueryResult : ParseResult
{
	public ParseObject Result;

	public ParseQueryResult() : base()
	{
		Result = null;
	}

	public override void Reset ()
	{
		base.Reset ();

		Result = null;
	}
}

public class ParseQueryResults : ParseResult
{
	public IEnumerable<ParseObject> Results;

	public ParseQueryResults() : base()
	{
		Results = null;
	}

	public override void Reset ()
	{
		base.Reset ();

		Results = null;
	}
}

public class ParseQueryLevelResult : ParseResult
{
	public LevelData LevelData;

	public ParseQueryLevelResult() : base()
	{
		this.LevelData = null;
	}

	public override void Reset ()
	{
		base.Reset ();

		this.LevelData = null;
	}
}

public class ParseLinkUserResult : ParseQueryUserResult
{
	public bool IsNewUser;

	public ParseLinkUserResult() : base()
	{
		IsNewUser = false;
	}

	public override void Reset ()
	{
		base.Reset ();

		IsNewUser = false;
	}
}

public class ParseResult : ResultBase
{
    /// <summary>
    /// Holds the AggregateException of a faulted Task, as the fetch coroutines store it. It stays
    /// null when the task did not fault.
    /// </summary>
    public AggregateException Exception;

    public ParseResult()
	{
		Exception = null;
	}

	public override void Reset()
	{
		base.Reset();
		Exception = null;
	}
}
