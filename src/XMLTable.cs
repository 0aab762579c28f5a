/*
 * Keeps a keyed table of records of type T as a Unity component and mirrors it in an XML file of
 * instance elements. LoadTable starts LoadXML. LoadXML resolves a path with GetFileName, then
 * either reads the local save file through SaveXML or downloads it with WWW, decrypts it when
 * security is on, and turns each instance element into a record with LoadFieldInfo. AddData,
 * SaveData and CutData change the file through SaveXML, which uses FileOpen to make sure a file
 * exists, edits the loaded document with _AutoSetAttribute and writes it back. All of these share
 * the m_xmlData dictionary and DownloadState, and one static instance exists per pair of type
 * arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Reflection;
using UnityEngine;
using System.IO;
using System.Globalization;

/// <summary>
/// The field order of T is the file format: attribute i of an instance element maps to the i-th
/// public field that GetFields returns, and field 0 is the key.
/// </summary>
public class XMLTable<TYPE, T> : XML_Hader where T : new()
{
	/// <summary>
	/// Loaded records keyed by the value of their first field; null until the first load or add,
	/// and again after Dispose.
	/// </summary>
	private Dictionary<TYPE, T> m_xmlData;

	/// <summary>
	/// Matches the version element written into SAVE files; its first attribute holds the version
	/// string that IsOverWritting and IsCleanCaching compare.
	/// </summary>
	private string xpathVersion = "_ROOT/version[@xml]";
	
	public string	DebugText	= System.String.Empty;
	
	/// <summary>
	/// Static per closed generic type, so each distinct TYPE/T pair has its own instance, while
	/// subclasses with the same type arguments share one.
	/// </summary>
	private static XMLTable<TYPE, T> s_instance = null;
	public static XMLTable<TYPE, T> Instance 
	{
		get
		{
			return  s_instance;
		}
	}
	/// <summary>
	/// A second component, arriving once an instance is set, destroys its own game object;
	/// otherwise the instance becomes whatever component FindObjectOfType returns, not necessarily
	/// this one.
	/// </summary>
	private void Awake()
	{
		if (s_instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		s_instance	= FindObjectOfType(typeof(XMLTable<TYPE, T>)) as XMLTable<TYPE, T>;
	}
	private void OnApplicationQuit()
	{
		s_instance	= null;
	}
	
	/// <summary>
	/// Stores the caller's dictionary itself, so later edits through either reference affect the
	/// same table.
	/// </summary>
	public void		SetTable(Dictionary<TYPE, T> dictionary)
	{
		m_xmlData	= dictionary;
	}
	public Dictionary<TYPE, T> GetTable
	{
		get { return m_xmlData; }
		set { m_xmlData = value; }
	}
	
	/// <summary>
	/// PathFileName stays set after this call, so later GetFileName calls also use the overriding
	/// name.
	/// </summary>
	private void	SaveTable(T data, bool bOverWritting, string UserDefineFileName)
	{
		PathFileName	= UserDefineFileName;
		SaveXML(data, bOverWritting);
	}
	private void	SaveTable(T data, bool bOverWritting)
	{
		SaveXML(data, bOverWritting);
	}
	/// <summary>
	/// Edits only the file; CutData removes the dictionary entry after calling this.
	/// </summary>
	private void	RemoveTable(TYPE key)
	{
		T data			= FindData(key);
		if (data == null)
		{
			Debug.LogError("Not Find Data:" + key);
			return;
		}
		SaveXML(data, false, true);
	}
	private void	RemoveTable(T data)
	{
		SaveXML(data, false, true);
	}
	
	/// <summary>
	/// The table fills over later frames; DownloadState reaches COMPLETE only when CompleteDownload
	/// finishes.
	/// </summary>
	public override void	LoadTable()
	{
		StartCoroutine(LoadXML());
	}

	/// <summary>
	/// With bOverWritting true, FileOpen rewrites the file as an empty root, and because data is
	/// null on a new file, SaveXML adds one instance holding NewObject's defaults; for iMessageData
	/// that is id MSG_001. FTP paths are refused inside SaveXML.
	/// </summary>
	public override void	CreateFile() 
	{
        if (path_type == PATH_TYPE.SAVE) 
        {
            Debug.LogError("PATH_TYPE.SAVE is Runtime Auto Create File");
        }
        else
        {
            SaveXML(default(T), true);
        }
    }
	private void	OnDestroy()
	{
		Dispose();
	}
	/// <summary>
	/// LoadXML calls this first, so every reload starts from an empty table in READY state.
	/// </summary>
	private void	Dispose()
	{
		if (m_xmlData != null)
		{
			m_xmlData.Clear();
			m_xmlData		 = null;
		}
		DownloadState		 = DWONLOAD_STATE.READY;
	}
	/// <summary>
	/// UTF-8 without a byte order mark, indented.
	/// </summary>
	private XmlWriterSettings	GetXMLSetting()
	{
		XmlWriterSettings	setting = new XmlWriterSettings();
		setting.Encoding		= new UTF8Encoding(false);
		setting.Indent			= true;
		return setting;
	}
	/// <summary>
	/// Returns null when "GoFrameWork" or its WWWPATH is missing.
	/// </summary>
	private string GetFileName()
	{
		GameObject	goFramework	= GameObject.Find("GoFrameWork");
		if(goFramework == null)
		{
			Debug.LogError("Not Find GoFrameWork");
			return null;
		}
		WWWPATH		WWWData		= goFramework.GetComponent<WWWPATH>();
		if (WWWData == null)
		{
			Debug.LogError("Not Find Component:WWWPATH");
			return null;
		}
		// The default file name is the game object's name lowercased plus .xml, e.g. iMessageTable
		// gives imessagetable.xml; a non-empty PathFileName replaces it and keeps its case.
		string		path		= "table/";
		string		filename	= name.ToLower() + ".xml";
		if (string.IsNullOrEmpty(PathFileName) == false) 
		{
			filename				= PathFileName + ".xml";
		}
		if (path_type == PATH_TYPE.FTP)
		{
			// The download master file sits directly under PATH_FTP, while other tables go under
			// ROOT_FTP plus the table/ folder.
			if (filename.Contains("idownloadmaster.xml") == true)
			{
				return WWWData.PATH_FTP + filename;
			}

			return WWWData.ROOT_FTP + path + filename;
		}
		else if (path_type == PATH_TYPE.STREAMING)
		{
			if (filename.Contains("idownloadmaster.xml") == true)
			{
				return WWWData.PATH_STREAM + filename;
			}
			return  WWWData.ROOT_STREAM + path + filename;
		}
		else if (path_type == PATH_TYPE.SAVE)
		{
			// SAVE files go straight under PATH_SAVE with no table/ folder.
			return  WWWData.PATH_SAVE + filename;
		}
		
		Debug.LogError("Not Define Type:" + path_type);
		return null;
	}
	/// <summary>
	/// Builds one T from an instance element's attributes by position and adds it to the table,
	/// keyed by field 0.
	/// </summary>
	private void LoadFieldInfo(XmlAttributeCollection XmlAttr)
	{
		if (XmlAttr == null)
		{
			Debug.LogError("Faild Pointer");
		}
		Type		tType		= typeof(T);
		FieldInfo[]	info		= tType.GetFields();
		T			newData		= new T();
		object 		keyValue 	= null;
		// A count mismatch only logs; fields past the last attribute keep their defaults.
		if(info.Length != XmlAttr.Count)
		{
			Debug.LogError("[ERROR] Out of Bound LoadFieldInfo, Changed Class Field:"
			               +info.Length+"!="+XmlAttr.Count+":"+GetFileName());
		}
		// Only the listed field types are parsed; float uses the invariant culture so a decimal
		// point reads the same on every device.
		for (int i = 0; i < info.Length && i < XmlAttr.Count; ++i)
		{
			Type idType		= info[i].FieldType;
			if (idType == typeof(string))
				info[i].SetValue(newData, XmlAttr[i].InnerText);
			else if (idType == typeof(int))
				info[i].SetValue(newData, int.Parse(XmlAttr[i].InnerText));
			else if (idType == typeof(uint))
				info[i].SetValue(newData, uint.Parse(XmlAttr[i].InnerText));
			else if(idType == typeof(float))
				info[i].SetValue(newData, float.Parse(XmlAttr[i].InnerText, CultureInfo.InvariantCulture));
			else if (idType == typeof(byte))
				info[i].SetValue(newData, byte.Parse(XmlAttr[i].InnerText));
			else if (idType == typeof(bool))
				info[i].SetValue(newData, bool.Parse(XmlAttr[i].InnerText));
			else if (idType == typeof(short))
				info[i].SetValue(newData, short.Parse(XmlAttr[i].InnerText));
			else
			{
				Debug.LogError("Not Support Type:" + idType.ToString());
				// An unsupported field keeps its default; if it is field 0, no key is taken and
				// the record is dropped below.
				continue;
			}

			// The key is read back from the field after parsing, so it is already typed (an int
			// key "7" becomes 7), and field 0's type must equal TYPE for the cast below.
			if (keyValue == null && i==0)
			{
				keyValue = info[0].GetValue(newData);
			}
		}

		if (keyValue == null)
		{
			Debug.LogError("Failed LoadTable");
			return;
		}

		// UpdateTable stays false so loading never writes back; a duplicate key logs and the first
		// record is kept.
		AddData((TYPE)keyValue, newData);
	}
	
	/// <summary>
	/// Edits xmlDoc in place for one record: it finds the instance element whose key attribute
	/// equals field 0, then removes it, overwrites its attributes, or builds and appends a new
	/// element when none exists.
	/// </summary>
	protected void _AutoSetAttribute(XmlDocument xmlDoc, T data, bool RemoveData)
	{
		if (data == null || xmlDoc == null)
		{
			Debug.LogError("Faild Pointer");
			return;
		}
		
		Type		tType		= typeof(T);
		FieldInfo[] mFields		= tType.GetFields();
		XmlNode		node		= null;
		XmlElement 	element  	= null;
		for(int i = 0; i < mFields.Length; i++)
		{
			string	nodeName	= mFields[i].Name;
			if (i == 0)
			{
				// A value holding a single quote goes in double quotes.
				string value	= Convert.ToString(mFields[i].GetValue(data), CultureInfo.InvariantCulture);
				string quote	= value.Contains("'") ? "\"" : "'";
				// For key field id with value MSG_001 this yields _ROOT/instance[@id='MSG_001'];
				// the value uses the invariant culture so it matches how it was written.
				string xpath	= "_ROOT/instance[@" + nodeName + "=" + quote + value + quote + "]";
				node			= xmlDoc.SelectSingleNode(xpath);
				// Removal returns at field 0, before any other field is looked at.
				if (RemoveData == true)
				{
					// A record that was never saved has no element to remove.
					if (node != null)
						xmlDoc.DocumentElement.RemoveChild(node);
					return;
				}
			}

			// Attributes are overwritten by index without checking names, so the element's
			// attribute order must follow the field order.
			if (node != null)
			{
				node.Attributes[i].Value = Convert.ToString(mFields[i].GetValue(data), CultureInfo.InvariantCulture);
			}
			else
			{
				// The node lookup happens only at field 0, so every later field takes the same
				// branch as the first.
				if (element == null)
				{
					element    = xmlDoc.CreateElement("instance");
				}
				
				object tmpVal = mFields[i].GetValue(data);
				if(tmpVal == null)
				{
					Debug.LogError("Not Define Valeu: (ex) string id = ???[" + mFields[i] + "]");
					// Written empty, so the attributes keep the fields' positions.
					element.SetAttribute(nodeName, string.Empty);
				}
				else
				{
					element.SetAttribute(nodeName, Convert.ToString(tmpVal, CultureInfo.InvariantCulture));
				}
			}
		}
		
		// Only a new record is appended; an updated element is already in the tree.
		if (element != null)
		{
			xmlDoc.DocumentElement.AppendChild(element);
		}

	}
	
	public T	NewObject()
	{
		return new T();
	}
	/// <summary>
	/// Adds or updates the record's element in the file by key, without touching the in-memory
	/// table.
	/// </summary>
	public void	SaveData(T data)
	{
		if (data == null)
		{
			Debug.LogError("Failed Pointer");
		}
		else
		{
			SaveTable(data, false);		
		}
	}
	/// <summary>
	/// Adds only a new key; a duplicate logs and returns default without replacing or saving. With
	/// UpdateTable the record is also written to the file.
	/// </summary>
	public T	AddData(TYPE key, T data, bool UpdateTable=false)
	{
		if (data == null)
		{
			Debug.LogError("Failed AddData");
			return default(T);
		}

		if (m_xmlData == null)
		{
			m_xmlData	= new Dictionary<TYPE, T>();
		}

		if (FindData(key) == null)
		{
			m_xmlData.Add(key, data);
			
			if (UpdateTable == true)
			{
				SaveTable(data, false);
			}
		}
		else
		{
			Debug.LogError(typeof(T).Name +":Already Define Key :"+key);
			return default(T);
		}
		
		return data;
	}
	
	/// <summary>
	/// The file is edited before the entry is removed, because RemoveTable looks the record up by
	/// key.
	/// </summary>
	public void	CutData(TYPE key, bool UpdateTable)
	{
		if (FindData(key) != null)
		{
			if (UpdateTable == true)
			{
				RemoveTable(key);
			}
			m_xmlData.Remove(key);
		}
		else
		{
			Debug.LogError("Failed CutData:" + key);
		}
	}
	public int GetCount()
	{
		if (m_xmlData == null)
		{
			return 0;
		}

		return m_xmlData.Count;
	}
	/// <summary>
	/// Returns default (null for class records) when no table is loaded or the key is absent.
	/// </summary>
	public T FindData(TYPE key)
	{
		if (m_xmlData == null)
		{
			return default(T);
		}
		if (m_xmlData.ContainsKey(key) == false)
		{
			return default(T);
		}
		return m_xmlData[key];
	}
	/// <summary>
	/// Appends to the caller's list and keeps its existing entries.
	/// </summary>
	public void FindAllKey(ref ArrayList keys)
	{
		if (m_xmlData == null)
		{
			return;
		}
		foreach(TYPE key in m_xmlData.Keys)
		{
			keys.Add(key);
		}
	}
	public void FindAllKey(ref List<TYPE> keys)
	{
		if (m_xmlData == null)
		{
			return ;
		}
		foreach(TYPE key in m_xmlData.Keys)
		{
			keys.Add(key);
		}
	}

	/// <summary>
	/// Replaces the table with a new dictionary filled in ascending key order; references taken
	/// earlier through GetTable still point to the old dictionary.
	/// </summary>
	public void	OrderByKey()
	{
		m_xmlData = m_xmlData.OrderBy(p=>p.Key).ToDictionary(p => p.Key, p => p.Value);
	}
	public void	OrderByKeyDescending()
	{
		m_xmlData = m_xmlData.OrderByDescending(p=>p.Key).ToDictionary(p => p.Key, p => p.Value);
	}

	/// <summary>
	/// The selector gets whole key-value pairs, so records can be ordered by any field, e.g. p
	/// =&gt; p.Value.Version.
	/// </summary>
	public void OrderByValue<TSource>(Func<KeyValuePair<TYPE, T>,TSource> keySelector)
	{
		m_xmlData = m_xmlData.OrderBy(keySelector).ToDictionary(p => p.Key, p => p.Value);
	}
	public void OrderByValueDescending<TSource>(Func<KeyValuePair<TYPE, T>,TSource> keySelector)
	{
		m_xmlData = m_xmlData.OrderByDescending(keySelector).ToDictionary(p => p.Key, p => p.Value);
	}
	/// <summary>
	/// Returns the keys of the matching pairs.
	/// </summary>
	public List<TYPE>   WhereValue(Func<KeyValuePair<TYPE, T>,bool> keySelector)
	{
		return m_xmlData.Where(keySelector).ToDictionary(p => p.Key, p => p.Value).Keys.ToList();
	}

	public void FindAllData(ref List<T> list)
	{
		if (m_xmlData == null)
		{
			return ;
		}
		foreach(T data in m_xmlData.Values)
		{
			list.Add(data);
		}
	}
	
	/// <summary>
	/// True only when the document has a version element whose first attribute differs from the
	/// stored ftpVersion preference, or no preference is stored. It then stores the new value and
	/// sets the download master's clean flag, so one version triggers this only once.
	/// </summary>
	private bool IsCleanCaching(XmlDocument xmlDoc)
	{
		if(xmlDoc == null)
		{
			return false;
		}
		XmlNode	node	  = xmlDoc.SelectSingleNode(xpathVersion);
		if (node != null)
		{
            string version = PlayerPrefs.GetString("ftpVersion");
            if (string.IsNullOrEmpty(version) == true || node.Attributes[0].Value != version)
            {
                PlayerPrefs.SetString("ftpVersion", node.Attributes[0].Value);
                iDownloadMaster.IsCleanAssetsVersionTable = true;
                return true;
            }
		}
		
		return false;
	}
	/// <summary>
	/// True when the file is missing or its version differs from PlayVersion, e.g. a stored 1.0
	/// against 1.1; a file without a version element only logs and returns false, so it is kept.
	/// </summary>
	public bool IsOverWritting(string path, string PlayVersion)
	{
		if(File.Exists(path) == true)
		{
			StreamReader	loReader			= new StreamReader(path);
			if(loReader == null)
			{
				Debug.LogError("Failed StreamReader ():" + path);
				return false;
			}
			string 			text			    = loReader.ReadToEnd();
			loReader.Close();
			loReader							= null;
			
			XmlDocument		xmlDoc 			    = new XmlDocument();
			// With no resolver, external resources named in the file are not fetched while
			// parsing.
			xmlDoc.XmlResolver					= null;
			xmlDoc.LoadXml(text);
			XmlNode			node				= xmlDoc.SelectSingleNode(xpathVersion);
			if (node != null)
			{
				string version 					= node.Attributes[0].Value;
				if (version != PlayVersion)
				{
					return true;
				}
			}
			else
			{
				Debug.LogError("Not Define xpathVersion Format:" + path);
			}
			if(xmlDoc != null)
			{
				xmlDoc.RemoveAll();
				xmlDoc							= null;
				text							= null;
			}

			return false;
		}
		return true;
	}
	/// <summary>
	/// Writes an empty file when one is needed and returns true only when it wrote one.
	/// </summary>
	private bool FileOpen(string path, bool bOverWritting)
	{
		if (string.IsNullOrEmpty(path))
		{
			Debug.LogError("Not Define path");
			return false;
		}

		if (bOverWritting == false)
		{
			// A missing plain file, or with security a missing _xxx copy, forces a rewrite; for
			// SAVE files a version change does too, which discards the saved records.
			if (File.Exists(path) == false || (UsingSecurity == true && File.Exists(path + "_xxx") == false))
			{
				bOverWritting								= true;
			}
			else if (path_type == PATH_TYPE.SAVE)
			{
				bOverWritting								= IsOverWritting(path, WWWPATH.Instance.VersionSaveXML);
			}
		}

		if (bOverWritting == true)
		{
			// The result is a _ROOT element, holding only a version element for SAVE files, with
			// no records.
			XmlTextWriter	writer		= new XmlTextWriter(path, this.GetXMLSetting().Encoding);
			
			writer.Formatting		= System.Xml.Formatting.Indented;
			writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			
			writer.WriteStartElement("_ROOT");
			
			if (path_type == PATH_TYPE.SAVE)
			{
				writer.WriteStartElement("version");
				writer.WriteStartAttribute("xml");
				writer.WriteValue(WWWPATH.Instance.VersionSaveXML);
				writer.WriteEndAttribute();
				writer.WriteEndElement();
			}
			
			writer.WriteEndElement();
				
			writer.Flush();
			writer.Close();

			// The encrypted copy is made from the plain file just written, so both start as the
			// same empty root.
			if(this.UsingSecurity == true)
			{
				XmlDocument		xmlDoc			= new XmlDocument();
				xmlDoc.Load(path);
				string xmlCrypto				= WWWPATH.Encrypt(xmlDoc.InnerXml, WWWPATH.Instance.XMLSecurityKey);
				System.IO.File.WriteAllText(path + "_xxx", xmlCrypto);
				Debug.LogWarning("[XML Security] OverWrite XML FileOpen:" + path+"_xxx");
			}
			Debug.LogWarning("[XML] OverWrite XML FileOpen:" + path);
			return true;
		}

		return false;
	}

	private string	SaveXML(T data, bool bOverWritting)
	{
		return SaveXML(data, bOverWritting, false);
	}

	/// <summary>
	/// Reads the file, applies the change for data, writes the plain file (the encrypted copy when
	/// security is on), and returns the document text, encrypted when security is on.
	/// </summary>
	private string	SaveXML(T data, bool bOverWritting, bool bRemoveData)
	{
        // FTP tables are read-only here, so loading and saving both stop at this check.
        if (path_type == PATH_TYPE.FTP)
        {
            Debug.LogError("[ERROR] FTP Is Not Support SaveXML");
            return null;
        }

        string		    path		= GetFileName();
		if (path == null) return null;

		string filePrefix	= "file://";
        int idx				= path.IndexOf(filePrefix);
		if (idx >= 0)
		{
			path				= path.Remove(idx, filePrefix.Length);
		}
		
		string sParentDir		= Path.GetDirectoryName(path);
		if (Directory.Exists(sParentDir) == false)
			Directory.CreateDirectory(sParentDir);
		
		// bCreated tells the code below whether the file was just reset to an empty root.
		bool	bCreated		= FileOpen(path, bOverWritting);
		
		/************************************************
		**				XML File Open	               **
		************************************************/
        StreamReader	loReader			= null;
		string 			text			    = System.String.Empty;
		XmlDocument		xmlDoc 			    = new XmlDocument();
		xmlDoc.XmlResolver					= null;
		
		/************************************************
		**				   Load File                   **
		************************************************/
		string			xmlPath				= path;
		// With security on, the encrypted copy is read and decrypted, because the plain file holds
		// only the empty root.
		if(this.UsingSecurity == true)
		{
			xmlPath							+="_xxx";
		}

		loReader							= new StreamReader(xmlPath);
		if(loReader == null)
		{
			Debug.LogError("Failed StreamReader ():" + xmlPath);
			return null;
		}
		text								= loReader.ReadToEnd();
		loReader.Close();
		loReader							= null;
		
		if(this.UsingSecurity == true)
		{
			text							= WWWPATH.Decrypt(text, WWWPATH.Instance.XMLSecurityKey);
		}

		// An empty string rather than null is returned, so LoadXML does not take its null branch.
		if (string.IsNullOrEmpty(text) == true)
		{
			Debug.LogError("[ERROR] Failed text is null");
			return System.String.Empty;
		}

		xmlDoc.LoadXml(text);
		text								= System.String.Empty;

		// if ready to new file, but no have data...
		if (bCreated == true && data == null)
		{
			// A new, empty file gets one record with NewObject's default values.
			data							= this.NewObject();
			if (data == null)
			{
				Debug.LogError("Faild new T");
				return null;
			}
		}
		
		// A plain load (data null, file not new) skips editing and only returns the text; that
		// text is encrypted again when security is on, because LoadXML decrypts it itself.
		if (data != null)
		{
			this._AutoSetAttribute(xmlDoc, data, bRemoveData);
			
			// With security on, the plain file keeps only the empty root that FileOpen wrote.
			if(this.UsingSecurity == false)
			using(XmlWriter w = XmlWriter.Create(path, GetXMLSetting()))
			{
				if(xmlDoc != null) xmlDoc.Save(w);
				w.Close();
			}
			
			// With security on, the edited document goes only into the _xxx copy, encrypted.
			text							= xmlDoc.InnerXml;
			if(this.UsingSecurity == true)
			{
				text						= WWWPATH.Encrypt(xmlDoc.InnerXml, WWWPATH.Instance.XMLSecurityKey);
				System.IO.File.WriteAllText(path + "_xxx", text);
			}
		}
		else
		{
			if(this.UsingSecurity == false)
			{
				text						= xmlDoc.InnerXml;
			}
			else
			{
				text						= WWWPATH.Encrypt(xmlDoc.InnerXml, WWWPATH.Instance.XMLSecurityKey);
			}
		}

		return text;
	}

	/// <summary>
	/// Holds DownloadState at PAUSE, checking each frame, until IsPauseDownloadState turns false,
	/// then sets COMPLETE.
	/// </summary>
	protected IEnumerator	CompleteDownload()
	{
		DownloadState		 = DWONLOAD_STATE.PAUSE;
		while(IsPauseDownloadState)
		{
			yield return null;
		}

        DownloadState		 = DWONLOAD_STATE.COMPLETE;
	}

	/// <summary>
	/// Reloads the whole table from its file, then hands over to CompleteDownload; a download error
	/// sets FAILED and empty text sets ERROR, and neither reaches COMPLETE.
	/// </summary>
	protected IEnumerator	LoadXML()
	{
		Dispose();
		if (m_xmlData == null)
		{
			m_xmlData			= new Dictionary<TYPE, T>();
		}

        string path       = GetFileName();
        if (path == null) yield break;

        if(this.UsingSecurity == true)
        {
            path              += "_xxx";
        }

		if (string.IsNullOrEmpty(path))
		{
			Debug.LogError("Not Define path");
			yield break;
		}
		
		if (DownloadState == DWONLOAD_STATE.COMPLETE)
		{
            Debug.LogWarning("Complete Downloading LoadXML ():" + path);
			yield break;
		}
		
		// Intializing DownloadState
		DownloadState		 = DWONLOAD_STATE.READY;
		
		string 				text			= null;
		// SAVE files are read locally through SaveXML, which also creates or version-resets the
		// file before reading.
		if (path_type == PATH_TYPE.SAVE)
		{
			text				= SaveXML(default(T), false);
			if (text == null)
			{
				Debug.LogError("[ERROR] Not Complete LoadXML:" + path);
				StartCoroutine(CompleteDownload());
				yield break;
			}
		}
		else
		{
			if (path.Contains("http://") || path.Contains("https://"))
			{
				// The changing query value keeps HTTP caches from serving an older copy of the
				// table.
				path						= path + "?nocache=" + iUtil.GetClientTime();
			}
			WWW				www				= new WWW(path);
			iDownloadMaster.CurDownloadFileName	= Path.GetFileName(path);
			
			while (www.isDone == false)
			{
				yield return null;
			}
			
			// On error the state becomes FAILED and the table stays empty.
			if (www.error != null)
			{
				Debug.LogError("[ERROR www] :" + www.error);
				www.Dispose();
				www						 = null;
				DownloadState			 = DWONLOAD_STATE.FAILED;
				yield break;
			}
			iDownloadMaster.CurDownloadFileName			= string.Empty;

			text							= www.text;
			www.Dispose();
			www							= null;
		}
		if(this.UsingSecurity == true)
		{
			text							= WWWPATH.Decrypt(text, WWWPATH.Instance.XMLSecurityKey);
		}
		if(text == null || string.IsNullOrEmpty(text))
		{
			Debug.LogError("[ERROR]XML File Error:" + path);
			DownloadState				 = DWONLOAD_STATE.ERROR;
			yield break;
		}
		
		XmlDocument		xmlDoc			= new XmlDocument();
		xmlDoc.XmlResolver				= null;
		xmlDoc.LoadXml(text);
		XmlElement		elmRoot			= xmlDoc.DocumentElement;
		// Matches instance elements at any depth; the version element is ignored.
		XmlNodeList 	elemList		= elmRoot.GetElementsByTagName("instance");

		for (int i = 0; i < elemList.Count; ++i)
		{
			LoadFieldInfo(elemList[i].Attributes);
		}

		// Only the download master file can trigger a cache clean, and the check also stores the
		// new version.
		if (path.Contains("idownloadmaster.xml") == true && IsCleanCaching(xmlDoc))
		{
			Caching.CleanCache();
			Debug.LogError("[CleanCache]");
		}

		if(xmlDoc != null)
		{
			xmlDoc.RemoveAll();
			xmlDoc 						= null;
		}
		
		// COMPLETE is set only after any pause that is in effect ends.
		StartCoroutine(CompleteDownload());
	}
}
