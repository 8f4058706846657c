/// <summary>
/// Holds a string key/value change and a reason-tagged batch of such changes, each with a ToString
/// for logging.
/// </summary>
public struct iCloudString
{
	public string key;
	public string newValue;
	public override string ToString()
	{
		return string.Format("[iCloudString] [key:{0}] [new:{1}]", key, newValue);
	}
}

public class iCloudDataChanged
{
	public iCloudChangeReason Reason;
	public iCloudString[] ChangedValues;
	
	public override string ToString()
	{
		string strings = string.Empty;
		// ChangedValues must be set; entries are joined with newlines, with none after the last,
		// and an empty array leaves the list blank.
		for(int i = 0; i < ChangedValues.Length; i++)
		{
			strings += ChangedValues[i].ToString();
			if(i < ChangedValues.Length - 1)
			{
				strings += "\n";
			}
		}
		return string.Format("[iCloudDataChanged]\nReason: {0}\nChangedValues: {1}", Reason, strings);
	}
}
