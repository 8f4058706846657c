/*
 * Appends a space and the version name to this object's text, unless the name is empty.
 */
using UnityEngine;

public class VersionLabel : MonoBehaviour {
	// Use this for initialization
	void Start () 
	{
		string verStr = ParseServerInitializer._GetVersionName();
		if(verStr!=string.Empty)
		{
			tk2dTextMesh txt = GetComponent<tk2dTextMesh> ();
			txt.text += " "+verStr;
		}
	}
}
