/*
 * Holds asset bundle version records keyed by string and collects the keys or records whose ftp
 * flag equals the requested value, reading through the static shared table instance.
 */
using System.Collections;
using System.Collections.Generic;
using System;

public class AssetBundleVersionData
{
	public string	FileName;
	public string	type;
	public bool		ftp;
	public int		Version;
}

public class AssetsVersionTable : XMLTable<string, AssetBundleVersionData>
{
	/// <summary>
	/// Appends to the caller's list without clearing it, and returns unchanged when the shared
	/// instance has no table loaded.
	/// </summary>
	public void FindAllKey(ref ArrayList keys, bool bIsFtp)
	{
		if (Instance.GetTable == null)
		{
			return;
		}
		foreach(string key in Instance.GetTable.Keys)
		{
			AssetBundleVersionData data	= Instance.FindData(key);
			if (data.ftp == bIsFtp)
			{
				keys.Add(key);			
			}
		}
	}

	public void FindAllData(ref List<AssetBundleVersionData> list, bool bIsFtp)
	{
		if (Instance.GetTable == null)
		{
			return ;
		}
		foreach(AssetBundleVersionData data in GetTable.Values)
		{
			if(data.ftp == bIsFtp)
			{
				list.Add(data);
			}
		}
	}
}
