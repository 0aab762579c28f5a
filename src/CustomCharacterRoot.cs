/*
 * Builds one skinned character from several model parts by merging their meshes into a single
 * SkinnedMeshRenderer on this object. Start removes any existing skinned children, adds an empty
 * renderer, caches the child transforms as candidate bones and then sets bStart. Generate starts a
 * coroutine that waits for bStart and for any earlier run to finish. For each entry of the name
 * array, the text before '@' names a model and the full entry names a material, both loaded
 * through iDownloadMaster. AddList gathers their submeshes, materials and bones, and
 * ImportMaterialsPath fills the inspector fields from asset paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


// Materialへのパスは、使われるときまで作らない。

public class CustomCharacterRoot : MonoBehaviour
{
    // 組み合わされるメッシュの情報
    private List<CombineInstance> combineInstances;

    // マテリアル
    private List<Material> materials;

    // 骨組み
    private List<Transform> bones;

    // 根然あ骨組み
    private Transform[] transformsRoot;

    // 自動作成で問題が発生した場合、
    // falseにして複数回の生成を許す
    public bool UsingPrevLoading;

    // インスペクターでのみ情報が共有できるデータ

    public string[] models;
    /// <summary>
    /// Folder prefix for model loads; _Generate appends "/" and the model name. ImportMaterialsPath
    /// sets it to the part of the path below (CustomCharacter).
    /// </summary>
    public string ModelsRootPath = string.Empty;
    /// <summary>
    /// Prefix for material loads. ImportMaterialsPath sets it to ModelsRootPath plus "/materials".
    /// </summary>
    public string MaterialsRootPath = string.Empty;

    // 名前
    public List<string> importDummyNames;
    /// <summary>
    /// Material file names collected by ImportMaterialsPath. AddList adds nothing while this list
    /// or importDummyNames is null.
    /// </summary>
    public List<string> importMaterialsPath;

    // 解像度
    public int[] selectedResolution;

    // スタンバイ
    private bool bStart;
    /// <summary>
    /// Set for the whole of a _Generate run and cleared on every exit path, so overlapping Generate
    /// calls build one at a time.
    /// </summary>
    private bool bIsGenerate;

    // 古いマテリアル名
    private string[] OldTarget;


    /// <summary>
    /// If either root path is empty, Start returns without setting bStart, so every queued
    /// _Generate waits forever.
    /// </summary>
    IEnumerator Start()
    {
        // 初期化チェック
        if(string.IsNullOrEmpty(ModelsRootPath))
        {
            Debug.LogError("Not Define ModelsRootPath");
            yield break;
        }

        if(string.IsNullOrEmpty(MaterialsRootPath))
        {
            Debug.LogError("Not Define MaterialsRootPath");
            yield break;
        }

        // いったん消す
        foreach(SkinnedMeshRenderer smr in transform.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            Destroy(smr.gameObject);
        }

        // 消してないのがあったら、待つ
        while(true)
        {
            if(transform.GetComponentsInChildren<SkinnedMeshRenderer>().Length == 0)
                break;

            yield return null;
        }

        // スクリプトの依存性
        gameObject.AddComponent<SkinnedMeshRenderer>();

        // Also includes this object's own transform. AddList picks bones from this array by name,
        // so the skeleton must already sit under this object.
        transformsRoot = transform.GetComponentsInChildren<Transform>();


        // インスペクターの更新を忘れた時は、
        // クラスに所持しているデータを信用し
        // 再度生成を行うためのものです。

        if (UsingPrevLoading)
        {
            Generate(models);
        }
        
        bStart = true;
    }

    void OnDestroy()
    {
        combineInstances  = null;
        materials         = null;
        transformsRoot    = null;
        bones             = null;
        importDummyNames  = null;
        importMaterialsPath = null;
    }

    public void AutoGenerate()
    {
        Generate(models);
    }

    // メッシュの組み合わせに必要な情報をリストに追加
    private void AddList(GameObject child, Material mat)
    {
        // Appends one part to the working lists: its material, one CombineInstance per submesh of
        // its shared mesh, and the transforms named in its SkinnedMeshInfo. If any list or
        // component is missing, it logs and adds nothing, so that part drops out of the merge.
        if(importDummyNames == null || importMaterialsPath == null)
        {
            Debug.LogError("Failed Pointer");
            return;
        }

        if (transformsRoot == null)
        {
            Debug.LogError("Failed Pointer");
            return;
        }

        if (combineInstances == null)
        {
            Debug.LogError("Failed Pointer");
            return;
        }

        if (materials == null)
        {
            Debug.LogError("Failed Pointer");
            return;
        }

        if (bones == null)
        {
            Debug.LogError("Failed Pointer");
            return;
        }

        // チェック
        SkinnedMeshInfo smInfo = child.GetComponent<SkinnedMeshInfo>();
        
        if (smInfo == null || smInfo.bonesName == null)
        {
            Debug.LogError("Not Find Component SkinnedMeshInfo");
            return;
        }

        SkinnedMeshRenderer smr = child.GetComponent<SkinnedMeshRenderer>();

        if (smr == null)
        {
            Debug.LogError("Not Find Component SkinnedMeshRenderer");
            return;
        }

        // マテリアルの登録
        if (mat != null)
            materials.Add(mat);

        // メッシュの情報の追加
        for (int j = 0; j < smr.sharedMesh.subMeshCount; j++)
        {
            // A part whose mesh has three submeshes adds three entries here.
            CombineInstance combine = new CombineInstance();
            combine.mesh = smr.sharedMesh;
            combine.subMeshIndex = j;
            combineInstances.Add(combine);
        }

        // ボーン情報の登録
        foreach (string bn in smInfo.bonesName)
        {
            // Takes the first transform whose name matches; a name with no match adds nothing.
            foreach (Transform t in transformsRoot)
            {
                if(t == null)
                {
                    Debug.LogError("Failed Pointer");
                    continue;
                }

                if (t.name != bn)
                    continue;

                bones.Add(t);
                break;
            }
        }
    }


    /// <summary>
    /// モデルの生成
    /// </summary>
    public void Generate(string[] materialsName)
    {
        // Returns at once; _Generate builds the model over later frames.
        StartCoroutine(_Generate(materialsName));
    }


    /// <summary>
    /// Checks every name first, then loads each model and material in array order. After that it
    /// merges the parts into the renderer and passes the names to DestroyOldMaterials.
    /// </summary>
    IEnumerator _Generate(string[] materialsName)
    {
        // 頭の準備ができるまでま
        while(!bStart)
        {
            yield return new WaitForSeconds(iUtil.yieldTime);
        }

        // 生成に終わるのを待つ
        {
            while(bIsGenerate)
            {
                yield return new WaitForSeconds(iUtil.yieldTime);
            }

            bIsGenerate = true;
        }

       
        // New lists for each run; they are released again after the merge.
        combineInstances = new List<CombineInstance>();
        materials        = new List<Material>();
        bones = new List<Transform>();

        // なんぼなんでもおかしい。。
        foreach(string s in materialsName)
        {
            // A single empty name stops the whole run before anything is loaded.
            if(string.IsNullOrEmpty(s))
            {
                Debug.LogError("Models Name is NULL");
                Debug.LogWarning("Please Check Save XML Version");
                bIsGenerate = false;
                yield break;
            }
        }

        float startTime = Time.realtimeSinceStartup;


        for(int i = 0; i < materialsName.Length; i++)
        {            
            // For an entry "body@red", the model "body" is loaded, and the material is loaded by
            // the full text "body@red".
            string[] split = materialsName[i].Split('@');

            if (split.Length < 1)
            {
                Debug.LogError("Failed Object Naming %");
                bIsGenerate = false;
                yield break;
            }

            string modelName = split[0];
            
            // ダウンロード開始
            IEnumerator load = iDownloadMaster.Instance.Load(gameObject, 
                ModelsRootPath + "/" + modelName, null);

            // Steps the loader by hand so its yields pass through this coroutine. The loaded
            // object is read from its last Current value.
            while(load.MoveNext())
            {
                yield return load.Current;
            }
 
            // ダウンロード終了
            GameObject child = load.Current as GameObject;

            // マテリアルの読み込み
            Material mat = null;
            string materialName = MaterialsRootPath + "/" + materialsName[i];
                
            // DLチェック
            iDownload_AssetBundle idown = 
                iDownloadMaster.Instance.GetDownloadTable(materialName);

            // A material already in the download table is read from it instead of being loaded
            // again.
            if (idown == null)
            {
                // DL開始
                load = iDownloadMaster.Instance.Load(gameObject, 
                    materialName, null);
                    
                while(load.MoveNext())
                {
                    yield return load.Current;
                }
               
                mat = load.Current as Material;                        
            }
            else
            {
                mat = idown.GetStreamData<Material>(materialName);
            }

         
            // メッシュの情報を登録
            if (mat != null)
            {
                AddList(child, mat);
            }
            else
            {
                // The part is then left out of the merge, and Debug.Break pauses the editor.
                Debug.LogError("Failed Point mat is null :" + materialName);
                Debug.Break();
            }
        }

        // メッシュ合わせ        
        SkinnedMeshRenderer r = GetComponent<SkinnedMeshRenderer>();

        if (r == null)
        {
            Debug.LogError("Not Find Component:SkinnedMeshRedderer");
            bIsGenerate = false;
            yield break;
        }

        r.sharedMesh = new Mesh();
        // Passing false for mergeSubMeshes keeps one submesh per entry, so renderer materials line
        // up with submeshes by index. Passing false for useMatrices ignores each part's transform.
        r.sharedMesh.CombineMeshes(combineInstances.ToArray(), false, false);
        r.bones = bones.ToArray();
        r.materials = materials.ToArray();
        Debug.Log(
            "Generating character took: " + (Time.realtimeSinceStartup - startTime) * 1000 + " ms");
    
        combineInstances = null;
        materials = null;
        bones = null;

        // 古いマテリアルへのパスと今のマテリアルのパスを
        // 比較して一切なくなったのを削除
        DestroyOldMaterials(materialsName);

        bIsGenerate = false;
    }


    /// <summary>
    /// 古いマテリアルへのパスと今のマテリアルのパスを
    /// 比較して一切なくなったのを削除
    /// </summary>
    /// <param name="materialsName"></param>
    public void DestroyOldMaterials(string[] materialsName)
    {
        // Compares the new names with those of the previous run position by position and calls Cut
        // on the old material path wherever an entry changed. It then stores copies of the new
        // names. Example: old {"a@1","b@1"} and new {"a@2","b@1"} cut only MaterialsRootPath/a@1.
        // The first call cuts nothing, and a length mismatch logs without updating the stored
        // names.
        if(OldTarget != null)
        {
            if(OldTarget.Length != materialsName.Length)
            {
                Debug.LogError("Not Equal string length");
                return;
            }

            for(int i = 0; i < OldTarget.Length; i++)
            {
                if(!OldTarget[i].Equals(materialsName[i]))
                {
                    iDownloadMaster.Instance.Cut(
                        MaterialsRootPath + "/" + OldTarget[i]);
                }
            }
        }
        else {OldTarget = new string[materialsName.Length];}

        for(int i = 0; i <OldTarget.Length; i++)
        {
            OldTarget[i] = string.Copy(materialsName[i]);
        }
    }

    // モデルの名前を保存
    public void ImportMaterialsPath(SkinnedMeshRenderer smr, string path)
    {
        // Both lists are created on first use, so this does not depend on Start having run.
        if (importDummyNames == null)
            importDummyNames = new List<string>();

        if (importMaterialsPath == null)
            importMaterialsPath = new List<string>();

        if (smr == null)
        {
            Debug.LogError("Not Find Component SkinnedMeshRenderer");
            return;
        }

        string relativeBasePath = System.IO.Path.GetDirectoryName(path);

        // Trace: "Assets/Chars/(CustomCharacter)/Hero/hero.fbx" gives the directory
        // "Chars/(CustomCharacter)/Hero" here.
        relativeBasePath = relativeBasePath.Remove(0, "Assets/".Length);

        string[] splitPath =
            relativeBasePath.Split(new char[] { '/', '\\' });

        if(splitPath.Length < 1)
        {
            Debug.LogError("Failed splite path:" + relativeBasePath);
            return;
        }

        // (CustomCharacter)ディレクトリを探す
        {
            // The marker must be followed by a slash, so the asset has to sit in a subfolder of
            // it; in the trace, out_path becomes "Hero".
            int lastInd = relativeBasePath.IndexOf("(CustomCharacter)/");

            if (lastInd < 0)
            {
                Debug.LogError("Not Find Root Directroy:(CustomCharacter)");
                return;
            }

            // ディレクトリ名を作成
            string out_path = 
                relativeBasePath.Remove(0, lastInd + "(CustomCharacter)/".Length);

            if(string.IsNullOrEmpty(out_path))
            {
                Debug.LogError("Failed filename is null");
                return;
            }        
            
            // 実際のパスを作る
            string realPath = Application.dataPath + "/" + relativeBasePath;
        
            string modelName = smr.name;

            // キーを作る
            string key = modelName;

            // The key is everything before the first '-', so "hero-arm" and "hero-leg" share the
            // key "hero", and it is stored once.
            int index_sub = key.IndexOf('-');

            if(index_sub >= 0)
            {
                key = key.Substring(0, index_sub);
            }

            if (!importDummyNames.Contains(key))
            {
                importDummyNames.Add(key);
            }

            string littlePath = @"/materials";


            // In the trace, the search folder is Application.dataPath +
            // "/Chars/(Material)/Hero/materials", a tree parallel to the models.
            realPath = realPath.Replace("(CustomCharacter)", "(Material)");
            realPath += littlePath;
    
            // ファイル探し
            {
                foreach (string filePath in System.IO.Directory.GetFiles(realPath, @"*.mat"))
                {                                 
                    // Matches any .mat file whose path contains the full renderer name. Every
                    // match also sets both root paths, to "Hero" and "Hero/materials" in the
                    // trace.
                    if (filePath.Contains(modelName))
                    {                        
                        // ファイル名を保存する

                        string fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                        ModelsRootPath = out_path;
                        MaterialsRootPath = ModelsRootPath + littlePath;
                        importMaterialsPath.Add(fileName);
                    }
                }
                
            }

            // The list holds names from earlier calls too, so this fires only when no call has
            // found a material yet.
            if (importMaterialsPath.Count == 0)
            {
                Debug.LogError("Not Find Materials");
                Debug.Break();
            }
        }
    }
}
