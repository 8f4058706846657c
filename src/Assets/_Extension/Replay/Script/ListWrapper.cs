/*
 * Holds a list of strings as the one field of a serializable class.
 */
using System.Collections.Generic;

[System.Serializable]
public class ListWrapper
{
  public List<string> List;
}
