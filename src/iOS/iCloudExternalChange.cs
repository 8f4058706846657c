/// <summary>
/// Plain data with no behaviour: each change carries a reason code and an array of changed keys,
/// each holding a value-kind tag and an object value.
/// </summary>
public enum iCloudChangeReason
{
	ServerChange = 0,
	InitialSyncChange = 1,
	QuotaViolationChange = 2,
	AccountChange = 3
}

public enum iCloudValueType
{
	iCloudDataNone = 0,
	iCloudDataInt = 1,
	iCloudDataFloat = 2,
	iCloudDataString = 3
}

public class iCloudKeyValueChange
{
	public string Key;
	public iCloudValueType NewValueType;
	public object NewValue;

}

public class iCloudExternalChange
{
	public iCloudChangeReason Reason;
	public iCloudKeyValueChange[] ChangedKeyValues;
}
