/*
 * Unity property attribute that records a root path and an extension flag in readonly fields. Most
 * constructors chain into one of two full forms: a preset enum mapped to a path string, or a raw
 * path string. The third form sets a resources flag instead of a path.
 */
using UnityEngine;

public class PathAttribute : PropertyAttribute
{


	public readonly string rootPath;
	public readonly bool isResourcesFolder;

	public readonly bool includeExtension;

	public enum PresetPath
	{
		Assets,
		Resources,
	}

	public PathAttribute() : this(PresetPath.Assets, false)
	{
	}

	public PathAttribute(string rootPath) : this(rootPath, false)
	{
	}

	public PathAttribute(bool includeExtension) : this(PresetPath.Assets, includeExtension)
	{
	}

	public PathAttribute(PresetPath rootPath) : this(rootPath, false)
	{
	}

	public PathAttribute(PresetPath rootPath, bool includeExtension)
	{
		this.rootPath = GetPresetPath(rootPath);
		this.includeExtension = includeExtension;
	}

	public PathAttribute(string rootPath, bool includeExtension)
	{
		this.rootPath = rootPath;
		this.includeExtension = includeExtension;
	}

	/// <summary>
	/// Leaves rootPath null; only this constructor sets isResourcesFolder.
	/// </summary>
	public PathAttribute(bool isResourcesFolder, bool includeExtension)
	{
		this.isResourcesFolder = isResourcesFolder;
		this.includeExtension = includeExtension;
	}

	string GetPresetPath(PresetPath presetPath)
	{
		switch (presetPath)
		{
			case PresetPath.Assets:
				return "Assets/";
			case PresetPath.Resources:
				return "Assets/Resources/";
			// Any other enum value falls back to the Assets root.
			default:
				return "Assets/";
		}
	}


}
