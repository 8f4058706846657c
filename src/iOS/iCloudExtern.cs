/*
 * Declares the native entry points for an iCloud key-value store, bound to "__Internal", which on
 * iOS resolves to code linked into the app binary. Setters take a key and value. Each getter
 * returns a bool and delivers the value through a ref or out parameter. The string getter hands
 * back a raw IntPtr, and FreeMemory takes one. IsJailbroken is a separate device check.
 */
using System.Runtime.InteropServices;
using System;

public class iCloudExtern 
{
    private const string importString = "__Internal";

	[DllImport(importString, EntryPoint = "CloudInit")]
	public static extern void CloudInit();

    [DllImport(importString, EntryPoint = "CloudDataSetInt")]
    public static extern void CloudDataSetInt(string key, int value);

    [DllImport(importString, EntryPoint = "CloudDataGetInt")]
    public static extern bool CloudDataGetInt(string key, ref int value);	
	
	
    [DllImport(importString, EntryPoint = "CloudDataSetFloat")]
	public static extern void CloudDataSetFloat(string key, float value);
	
    [DllImport(importString, EntryPoint = "CloudDataGetFloat")]
    public static extern bool CloudDataGetFloat(string key, ref float value);
	
	
    [DllImport(importString, EntryPoint = "CloudDataSetString")]
	public static extern void CloudDataSetString(string key, string value);
	
    /// <summary>
    /// The value arrives as an IntPtr, so managed code must convert it, for example with
    /// Marshal.PtrToStringAnsi, before using it as a string.
    /// </summary>
    [DllImport(importString, EntryPoint = "CloudDataGetString")]
    public static extern bool CloudDataGetString(string key, out IntPtr value);


    [DllImport(importString, EntryPoint = "CloudDataHasKey")]
    public static extern bool CloudDataHasKey(string key);


    [DllImport(importString, EntryPoint = "CloudDataDeleteKey")]
    public static extern void CloudDataDeleteKey(string key);

    [DllImport(importString, EntryPoint = "CloudDataDeleteAll")]
    public static extern void CloudDataDeleteAll();

    [DllImport(importString, EntryPoint = "CloudDataSave")]
    public static extern void CloudDataSave();

	[DllImport(importString, EntryPoint = "FreeMemory")]
	public static extern void FreeMemory(IntPtr pointer);
	
	[DllImport(importString, EntryPoint ="IsJailbroken")]
    public static extern bool IsJailbroken();
}
