/*
 * Picks one of two given values with even odds, for float and int callers.
 */
using UnityEngine;

public static class CommonUtils
{

	public static float RandomTwo(float val1, float val2)
	{
		return RandomTwo<float>(val1, val2);
	}

	public static int RandomTwo(int val1, int val2)
	{
		return RandomTwo<int>(val1, val2);
	}

	private static T RandomTwo<T>(T val1, T val2)
	{
		// The int overload of Random.Range excludes its upper bound, so rand is 0 or 1.
		int rand = Random.Range(0,2);
		if(rand == 0)
		{
			return val1;
		}
		else
		{
			return val2;
		}
	}
}
