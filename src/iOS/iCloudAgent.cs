/*
 * Offers static get, set and delete calls for an iCloud key-value store, and turns change
 * notifications, delivered as one packed string, into an iCloudExternalChange passed to
 * ExternalChanges. The first access to Instance creates a GameObject carrying the agent and calls
 * iCloudExtern.CloudInit. As written, the setters, DeleteKey, DeleteAll and Save do nothing, the
 * getters return the given default, and HasKey returns false.
 */
using System;
using UnityEngine;

/*
A wrapper around the iCloud KVS API - all KVS calls should be made via this class
*/
public class iCloudAgent : MonoBehaviour
{
    public static iCloudAgent Instance
    {
        get
        {

            // CloudInit runs only when the instance is first created.
            if (null == mInstance)
            {
                GameObject go = new GameObject("iCloudAgent");
                mInstance = go.AddComponent<iCloudAgent>();
				
				iCloudExtern.CloudInit();
            }
            return mInstance;
        }
    }
    protected static iCloudAgent mInstance;

    public delegate void CloudDataExternalChangesCallbackFunction(iCloudExternalChange change);

    public CloudDataExternalChangesCallbackFunction ExternalChanges
    {
        get { return externalChanges; }
        set { externalChanges = value; }
    }
    private CloudDataExternalChangesCallbackFunction externalChanges;

	public static bool AcceptJailbrokenDevices = true;

    public static void SetInt(string key, int value)
    {

    }

    public static int GetInt(string key, int defaultValue)
    {
		return defaultValue;
    }

    public static int GetInt(string key)
    {
        // Shorthand with 0 as the default; GetFloat(key) and GetString(key) likewise use 0f and
        // string.Empty.
        return GetInt(key, 0);
    }

    public static void SetFloat(string key, float value)
    {
		
    }
	
	public static float GetFloat(string key, float defaultValue)
	{
		return defaultValue;
	}
	
    public static float GetFloat(string key)
    {
        return GetFloat(key, 0f);
    }
	
	
	//setString
    public static void SetString(string key, string value)
    {

    }

    public static string GetString(string key, string defaultValue)
    {
		return defaultValue;
    }

    public static string GetString(string key)
    {
        return GetString(key, string.Empty);
    }
	

    public static bool HasKey(string key)
    {
        return false;
    }


    public static void DeleteKey(string key)
    {
 
    }

    public static void DeleteAll()
    {

    }

    public static void Save()
    {
		
    }
	

    /*
    Packed data format:
    int: Reason
    int: Total Number of Key Values changed
    [
        int: String Length of Key Name
        int: Value Type (0 - None, {1,2,3} - {int, float, string}, negative integer - removal due to quota)
        int: String Length of Value (always 0 if Value Type is None or removal)
    ]
    [
        string: Key Name
        if Value Type is not None or removal:
        string: Value
    ]
    */
    private void KeyValueStoreDidChangeExternally(string keyValues)
    {
        // Nothing is parsed when this component has no handler set.
        if(ExternalChanges != null)
        {
            // Header fields are separated by '.'; splitString is used only for the header numbers,
            // while names and values are cut from keyValues by position.
            string[] splitString =  keyValues.Split('.');
            int changeReason = int.Parse(splitString[0]);
            int keyValuePairs = int.Parse(splitString[1]);

            int[] keyNameSizes = new int[keyValuePairs];
            int[] valueTypes = new int[keyValuePairs];
            int[] valueSizes = new int[keyValuePairs];

            // Skips the two leading fields plus their two separators.
            int startPosition = splitString[0].Length + splitString[1].Length + 2;

            for(int i = 0; i < keyValuePairs; i++)
            {
                keyNameSizes[i] = int.Parse(splitString[i * 3 + 2]);
                valueTypes[i] = int.Parse(splitString[i * 3 + 3]);
                valueSizes[i] = int.Parse(splitString[i * 3 + 4]);
                // Each header triple adds its three field lengths and three separators, so
                // afterwards startPosition points at the first key name. Example:
                // "1.1.3.1.2.abc42" starts at 4 and becomes 4+1+1+1+3 = 10; the key "abc" is read
                // at 10 and the int value "42" at 13.
                startPosition += splitString[i * 3 + 2].Length + splitString[i * 3 + 3].Length + splitString[i * 3 + 4].Length + 3;
            }

            iCloudKeyValueChange[] keyValueChanges = new iCloudKeyValueChange[keyValuePairs];
            for(int i = 0; i < keyValuePairs; i++)
            {
                keyValueChanges[i] = new iCloudKeyValueChange();
                keyValueChanges[i].Key = keyValues.Substring(startPosition, keyNameSizes[i]);
                startPosition += keyNameSizes[i];

                keyValueChanges[i].NewValueType = (iCloudValueType)valueTypes[i];
                switch((iCloudValueType)valueTypes[i])
                {
                case iCloudValueType.iCloudDataInt:
                    keyValueChanges[i].NewValue = int.Parse(keyValues.Substring(startPosition, valueSizes[i]));
                    break;
                case iCloudValueType.iCloudDataFloat:
                    keyValueChanges[i].NewValue = float.Parse(keyValues.Substring(startPosition, valueSizes[i]));
                    break;
                case iCloudValueType.iCloudDataString:
                    keyValueChanges[i].NewValue = keyValues.Substring(startPosition, valueSizes[i]);
                    break;
                default:
                    keyValueChanges[i].NewValue = null;
                    break;
                }

                // Only type 0 skips adding the value length; removals carry length 0 by the
                // format, so adding it changes nothing.
                startPosition += valueTypes[i] != 0 ? valueSizes[i] : 0;
            }

            iCloudExternalChange change = new iCloudExternalChange
            {
                Reason = (iCloudChangeReason)changeReason,
                ChangedKeyValues = keyValueChanges
            };

            // Dispatch goes through iCloudAgent.Instance, so the singleton's handler receives the
            // change.
            if(iCloudAgent.Instance.ExternalChanges != null)
            {
                iCloudAgent.Instance.ExternalChanges(change);
            }
        }
    }
}
