/*
 * Loads a table of records from an XML file, mapping each instance element's attributes by
 * position onto TValue's public fields and grouping records into lists keyed by the first field's
 * value. LoadTable starts the LoadXML coroutine, which resolves the path with GetFileName, takes
 * the text from a WWW request or, for save paths, from SaveXML, and passes every instance to
 * _AutoLoadTable. SaveXML writes the other way: CreateXMLFile makes a skeleton when needed,
 * _AutoSetAttribute updates the instance whose first attribute matches the record or appends one,
 * and the document is rewritten. Once DownloadState is COMPLETE, later loads return at once.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using UnityEngine;

#region Common
public class XMLMultiTable<TKey,TValue> : XML_Hader  where TValue : new()
{
    /// <summary>
    /// As a static field of a generic class this slot exists once per closed type, so each
    /// TKey/TValue pairing keeps its own single instance.
    /// </summary>
    static XMLMultiTable<TKey,TValue> s_instance = null;
    public static XMLMultiTable<TKey,TValue> Instance { get { return s_instance; } }

    public string DebugText = string.Empty;
    XmlWriterSettings settings;
    string xpathVersion = "_ROOT/version[@xml]";

    /// <summary>
    /// Each key lists every record whose first field parsed to that value, in load order; repeated
    /// keys append rather than replace.
    /// </summary>
    Dictionary<TKey,List<TValue>> m_xmlData = new Dictionary<TKey, List<TValue>>();

    public virtual void OnCustomCharacter( GameObject Root, TValue data ){}

    void Awake(){
        // The first component to wake keeps the slot; any later one destroys its whole GameObject,
        // not just itself.
        if ( s_instance != null && Instance != this ) {
            Destroy( gameObject );
            return;
        }
        s_instance = this;
    }
    void OnApplicationQuit() {
        s_instance = null;
    }
    public TValue NewObject(){
        return new TValue();
    }
    /// <summary>
    /// For a reference TValue the default is null, so SaveXML adds a blank record only when it had
    /// to create the file; save-path files are instead created by LoadXML through SaveXML.
    /// </summary>
    public override void CreateFile (){
        if( path_type == PATH_TYPE.SAVE) {
            Debug.LogError("PATH_TYPE.SAVE is Runtime Auto Create File");
            return;
        }

        TValue data = default(TValue);
        SaveXML(data);
    }
    /// <summary>
    /// Builds the location from the WWWPATH component on the GameObject named GoFrameWork,
    /// returning null if either is missing or path_type is unknown. The name is the lowercased
    /// GameObject name plus .xml, or PathFileName plus .xml with its case kept; an object named
    /// ItemTable on a streaming path gives ROOT_STREAM + table/itemtable.xml, while save paths skip
    /// the table/ folder.
    /// </summary>
    public string GetFileName() {
        GameObject go=GameObject.Find("GoFrameWork");
        
        if(go == null) {
            Debug.LogError("Not Find GoFrameWork");
            return null;
        }
        
        WWWPATH path=go.GetComponent<WWWPATH>();
        
        if(path == null){
            Debug.LogError("Not Find Component:WWWPATH");
            return null;
        }
        
        string PATH_FOLDER="table/";
        string FileName=name.ToLower()+".xml";
        if(!string.IsNullOrEmpty(PathFileName))
        {
            FileName = PathFileName+".xml";
        }
        
        if( path_type == PATH_TYPE.FTP ){
            // Contains is case-sensitive, so a PathFileName spelled in another case does not take
            // this branch.
            if( FileName.Contains("idownloadmaster.xml") ){
                return path.PATH_FTP+FileName;
            }
            return path.ROOT_FTP+PATH_FOLDER+FileName;
        }
        if( path_type == PATH_TYPE.STREAMING ){
            return path.ROOT_STREAM+PATH_FOLDER+FileName;
        }
        if( path_type == PATH_TYPE.SAVE ){
            return path.PATH_SAVE+FileName;                                                                    
        }
        Debug.LogError("Not Define Type:"+path_type);
        return null;
    }
    void OnDestroy() {
        ClearData();
    }
    /// <summary>
    /// Turns one instance's attributes into a TValue: the i-th attribute's text goes into the i-th
    /// field from GetFields, parsed as string, int, bool or invariant-culture float. For example,
    /// id='7' name='Sword' atk='1.5' with fields int id, string name, float atk yields key 7. The
    /// Parse calls throw on malformed text.
    /// </summary>
    void _AutoLoadTable( XmlAttributeCollection XmlAttr ) {
        if( XmlAttr == null ) {
            Debug.LogError("Failed Pointer");
        }
        Type clsType = typeof(TValue);
        
        FieldInfo[] infos = clsType.GetFields();
        
        TValue data = new TValue();
        
        object vKey  = null;
        
        // The count mismatch is only logged; fields past the last attribute keep their default
        // values.
        if( infos.Length != XmlAttr.Count ) {
            Debug.LogError("[ERROR] Out of Bound _AutoLoadTable, Changed Class Field:"+infos.Length+"!="+XmlAttr.Count);
        }
        
        for (int i = 0; i < infos.Length && i < XmlAttr.Count; i++) {
            Type fieldType = infos[i].FieldType;
            if(fieldType ==typeof(string)){
                infos[i].SetValue(data, XmlAttr[i].InnerText);
                
            } else if(fieldType==typeof(int)){
                infos[i].SetValue(data, int.Parse( XmlAttr[i].InnerText ));      
            } else if(fieldType==typeof(float)){
                infos[i].SetValue(data, float.Parse( XmlAttr[i].InnerText, CultureInfo.InvariantCulture ));      
            } else if(fieldType==typeof(bool)){
                infos[i].SetValue(data, bool.Parse( XmlAttr[i].InnerText ));      
            }else{
                Debug.LogError("Not Support Type:"+fieldType);      
                continue;
            }
            
            // The key is field 0's parsed value, so a string key with an empty attribute still
            // gives a non-null key and the record is kept.
            if( vKey == null && i == 0 ) {
                vKey = infos[0].GetValue(data);
            }
        }
        
        // Reached when field 0 has an unsupported type or there are no attributes, and the record
        // is dropped. Otherwise the cast unboxes, so TKey must be exactly field 0's type.
        if(vKey == null) {
            Debug.LogError("Failed LoadTable");
            return;
        }
        
        AddData((TKey)vKey,data);               
    }
    
    protected void _AutoSetAttribute( XmlDocument xmlDoc, TValue data ) {
        if ( data == null || xmlDoc == null ) {
            Debug.LogError("Faild Pointer");
            return;
        }
        Type clsType = typeof(TValue);
        
        FieldInfo[] fields = clsType.GetFields();
        
        XmlNode node = null;
        XmlElement InstanceAttr = null;
        
        for( int i =0; i < fields.Length; i++ ) {
            string attrName = fields[i].Name;
            
            // The lookup runs only for field 0; the node found there decides the branch for every
            // later field.
            if( i == 0 ) {                                                                      //< 로드한 데이터가 있으면
                // A value holding a single quote goes in double quotes.
                string value = Convert.ToString(fields[i].GetValue(data), CultureInfo.InvariantCulture);
                string quote = value.Contains("'") ? "\"" : "'";
                // For example, a first field id equal to 12 gives _ROOT/instance[@id='12'].
                string xPath = "_ROOT/instance[@" + attrName + "=" + quote + value + quote + "]";
                node = xmlDoc.SelectSingleNode(xPath);                                     
            }
            if( node != null ) {
                // Attributes are overwritten by index, not by name, so an existing element's
                // attribute order must match the field order.
                node.Attributes[i].Value = Convert.ToString(fields[i].GetValue(data), CultureInfo.InvariantCulture);
                continue;
            } 
            //< 새로 만든 데이터 라면
            if(InstanceAttr == null){
                // Attributes are named after the fields and added in field order, the order
                // _AutoLoadTable reads them back.
                InstanceAttr=xmlDoc.CreateElement("instance");
            }
            
            object objValue=fields[i].GetValue(data);
            if(objValue==null){
                Debug.LogError("Not Define Valeu: (ex) string id = ???["+fields[i]+"]");
                // Written empty, so the attributes keep the fields' positions.
                InstanceAttr.SetAttribute(attrName,string.Empty);
                continue;
            }
            InstanceAttr.SetAttribute(attrName,Convert.ToString(objValue, CultureInfo.InvariantCulture));
        }
        if( InstanceAttr != null ) {
            xmlDoc.DocumentElement.AppendChild(InstanceAttr);                   
        }
        
    }
    public override void LoadTable() {
        StartCoroutine( LoadXML() );
    }
    public void SaveTable( TValue data ){
        SaveXML(data);
    }

    /// <summary>
    /// Create the xml setting.
    /// </summary>
    void CreateXMLSetting()
    {
        // UTF8Encoding(false) writes no byte-order mark; Indent puts one element per line in saved
        // files.
        if (settings==null) {
            settings = new XmlWriterSettings ();
            settings.Encoding = new UTF8Encoding (false);
            settings.Indent = true;
        }
    }

    /// <summary>
    /// Clears the data.
    /// </summary>
    public void ClearData() {
        m_xmlData.Clear();
        // After this, only FindData and FindAllKey check for the null dictionary; AddData, Keys
        // and the indexer use it directly.
        m_xmlData = null;
        settings = null;
    }

    public IEnumerable<TKey> Keys {
        get { return m_xmlData.Keys; }
    }

    /// <summary>
    /// A missing key returns a fresh empty list that is not stored, so adding to it does not change
    /// the table; FindData returns null instead.
    /// </summary>
    public List<TValue> this[TKey key] {
        get {
            List<TValue> theList;
            if (m_xmlData.TryGetValue(key, out theList)) {
                return theList;
            } else {
                return new List<TValue>();
            }
        }
    }

    /// <summary>
    /// Adds the data.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="data">Data.</param>
    public void AddData(TKey key, TValue data) {
        List<TValue> theList;
        if (m_xmlData.TryGetValue(key, out theList)) {
            theList.Add(data);
        } else {
            theList = new List<TValue>();
            theList.Add(data);
            m_xmlData.Add(key, theList);
        }
    }
    /// <summary>
    /// Finds the data.
    /// </summary>
    /// <param name="key">Key.</param>
    public List<TValue> FindData(TKey key){
        if(m_xmlData==null){
            return null;
        }
        if(!m_xmlData.ContainsKey(key))    {
            return null;
        }
        return m_xmlData [key];
    }

    /// <summary>
    /// Finds all key.
    /// </summary>
    /// <param name="keys">Keys.</param>
    public void FindAllKey(ref ArrayList keys) {
        if(m_xmlData==null)    {
            return;
        }
        foreach (TKey key in m_xmlData.Keys) {
            keys.Add(key);
        }
    }

    /// <summary>
    /// Compares the file's version with the one stored in PlayerPrefs under ftpVersion and stores
    /// the file's value whenever they differ. With stored 3 and file 4 it returns true and stores
    /// 4, and the next check returns false.
    /// </summary>
    public bool IsOldBuildVersion (XmlDocument xmlDoc)
    {
        if(xmlDoc==null)    {
            return false;
        }
        XmlNode node = xmlDoc.SelectSingleNode(xpathVersion);
        if (node != null) {
            string serverVer = PlayerPrefs.GetString("ftpVersion");
            if (string.IsNullOrEmpty(serverVer) || ( node.Attributes [0].Value != serverVer)) {
                PlayerPrefs.SetString("ftpVersion",node.Attributes [0].Value);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Returns true when the file is missing or its version differs from PlayVersion; a matching
    /// version or no version element gives false.
    /// </summary>
    public bool IsOldSaveVersion(string path,string PlayVersion)
    {
        CreateXMLSetting();
        
        if (File.Exists (path)) {
            StreamReader r=new StreamReader(path);
            if(r==null){
                Debug.LogError("Failed StreamReader ():"+path);
                return false;
            }
            string read=r.ReadToEnd();
            r.Close();
            r=null;
            
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            
            xmlDoc.LoadXml(read);
            
            //< 버전 읽어옴.
            XmlNode xmlNode_version =xmlDoc.SelectSingleNode(xpathVersion);
            if( xmlNode_version != null ) {
                string curverion = xmlNode_version.Attributes[0].Value;
                if(curverion != PlayVersion){
                    return true;
                }
            }
            // Remove all xml        
            if(xmlDoc!=null){
                xmlDoc.RemoveAll();
                xmlDoc=null;
                read=null;
            }
            return false;
        }else{
            return true;
        }
    }
    /// <summary>
    /// Creates the XML file.
    /// </summary>
    /// <returns><c>true</c>, if XML file was created, <c>false</c> otherwise.</returns>
    /// <param name="path">Path.</param>
    bool CreateXMLFile(string path)
    {
        // Writes an empty _ROOT skeleton, plus a version element for save paths, when the file is
        // missing, or for save paths on a version mismatch, which overwrites the existing save.
        // Returns true only when it wrote the file.
        if(string.IsNullOrEmpty(path)){
            Debug.LogError("Not Define path");
            return false;
        }
        bool bCreate=false;
        if( !File.Exists (path) ){
            bCreate=true;
        }else{
            if( path_type == PATH_TYPE.SAVE) {
                bCreate = IsOldSaveVersion( path, WWWPATH.Instance.VersionSaveXML );    
            }else{
                bCreate =false;
            }
        }
        if( bCreate ) {
            CreateXMLSetting();
            
            XmlTextWriter textWriter = new XmlTextWriter( path,settings.Encoding);
            textWriter.Formatting = Formatting.Indented;
            textWriter.WriteProcessingInstruction("xml","version='1.0' encoding='UTF-8'");
            
            textWriter.WriteStartElement ("_ROOT");
            
            if( path_type == PATH_TYPE.SAVE) {
                textWriter.WriteStartElement ("version");                                   //< root은 _ROOT로
                textWriter.WriteStartAttribute ("xml");
                textWriter.WriteValue( WWWPATH.Instance.VersionSaveXML );
                textWriter.WriteEndAttribute();
                textWriter.WriteEndElement ();
            }
            textWriter.WriteEndElement();
            
            textWriter.Flush();
            textWriter.Close();
            Debug.Log("CreateXMLFile ():"+path);
            return true;
        }
        return false;
    }
    

    /// <summary>
    /// Returns the file's full text after writing, or null for FTP paths, an unresolved path or a
    /// failed new TValue.
    /// </summary>
    public string SaveXML( TValue data ) {
        if( path_type == PATH_TYPE.FTP) {
            Debug.LogError("[ERROR] FTP Is Not Support SaveXML");
            return null;
        }
        
        string path=GetFileName();
        if(path == null){
            Debug.LogWarning("multi create...path is null");
            return null;
        }
        
        string rmName="file://";
        int index=path.IndexOf(rmName);

        if( index >= 0) {
            path=path.Remove(index,rmName.Length);
        }

        string dir=Path.GetDirectoryName(path);
        if(!Directory.Exists(dir))    {
            Directory.CreateDirectory(dir);
        }

        CreateXMLSetting();
        bool bNeweXML=CreateXMLFile(path);
                
        XmlDocument xmlDoc = new XmlDocument ();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(path);
                
        // Only a newly created file turns a null record into a blank one, so a new file starts
        // with one default instance; for a value-type TValue, data is never null.
        if(bNeweXML ==true && data==null){
            data=NewObject();
            
            if(data ==null ){
                Debug.LogError("Faild new T");
                return null;
            }
        }
        
        if(data!=null){
            _AutoSetAttribute(xmlDoc,data);
        }else{
            Debug.LogWarning("Already Create XML:"+path);
        }
        
        using (XmlWriter w = XmlWriter.Create( path ,settings))
        {
            xmlDoc.Save (w);
            w.Close();
        }
        
        StreamReader r=new StreamReader(path);
        if(r==null){
            Debug.LogError("Failed StreamReader ():"+path);
            return null;
        }
        string read=r.ReadToEnd();
        r.Close();
        r=null;
        return read;
    }
    /// <summary>
    /// Loads the XML.
    /// </summary>
    protected IEnumerator LoadXML() {
        // Ends with DownloadState COMPLETE, FAILED or ERROR; a failed SaveXML also sets COMPLETE,
        // so that path is not retried. An exception while parsing ends the coroutine with the
        // state still READY.
        string path=GetFileName();
        if(path == null){
            yield break;
        }
        
        if(string.IsNullOrEmpty(path)){
            Debug.LogError("Not Define path");
            yield break;
        }
        if( DownloadState == DWONLOAD_STATE.COMPLETE) {
            Debug.LogWarning("Complete Downloading LoadXML ():"+path);
            yield break;
        }
        DownloadState = DWONLOAD_STATE.READY;
        
        string loadString = null;
        
        if( path_type == PATH_TYPE.SAVE) {
            // 새로 만들어 주는 로직을 타더라도 리슽 Xml file을 읽어서 릴측에서 체크하도록 한다. 한번 다운린되면 계속 읽어들임.
            loadString =SaveXML(default(TValue));
            if(loadString == null)
            {
                Debug.LogError("[ERROR] Not Complete LoadXML:"+path);
                DownloadState = DWONLOAD_STATE.COMPLETE;
                yield break;                                                   
            }
        }else{
            
            if( path.Contains("http://") || path.Contains("https://") ) {
                // Appends the client time in seconds as a query string so each request URL differs
                // and HTTP caches are bypassed.
                path += "?nocache=" + iUtil.GetClientTime().ToString();                 
            }
            WWW w=new WWW(path);

            // Set while the request runs and reset only after it succeeds.
            iDownloadMaster.CurDownloadFileName=System.IO.Path.GetFileName(path);
            while(w.isDone==false){
                yield return null;
            }
            if(w.error!=null ){
                Debug.LogError("[ERROR www] :"+w.error+":"+path);
                w.Dispose();
                w=null;
                DownloadState = DWONLOAD_STATE.FAILED;
                yield break;                                                   
            }
            
            iDownloadMaster.CurDownloadFileName=string.Empty;
            
            loadString =w.text;
            w.Dispose();
            w=null;
        }
        
        if(loadString == null || string.IsNullOrEmpty (loadString)){
            Debug.LogError("[ERROR]Faild Pointer:"+path);
            DownloadState = DWONLOAD_STATE.ERROR;
            yield break;
        }
        
        XmlDocument xmlDoc = new XmlDocument ();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml (loadString);
        
        XmlElement elmRoot = xmlDoc.DocumentElement;            
        // GetElementsByTagName matches instance elements at any depth below the root, not only
        // direct children.
        XmlNodeList elemList = elmRoot.GetElementsByTagName("instance"); // element name inner xml

        for (int cnt = 0; cnt < elemList.Count; cnt++) {
            _AutoLoadTable( elemList[cnt].Attributes );
        }
        
        // For the download master file only, a changed version clears Unity's asset bundle cache.
        if(path.Contains("idownloadmaster.xml") ) {
            if( IsOldBuildVersion( xmlDoc ) )                                               //< old버전의 값이면
            {
                Caching.CleanCache();                                                       //< 번들 캐쉬 모두 삭제
                Debug.LogError("[CleanCache]");
            }
        }
        // Clear
        if(xmlDoc!=null){
            xmlDoc.RemoveAll();
            xmlDoc=null;
        }
        DownloadState = DWONLOAD_STATE.COMPLETE;
        
        Debug.LogError("Don't Using XMLMultiTable:"+path);
    }
}
#endregion
