/*
 * Records the bone names of a SkinnedMeshRenderer so CustomCharacterRoot can later match them
 * against its own transforms by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkinnedMeshInfo : MonoBehaviour
{
    public List<string> bonesName;

    // 使われているボーンを列挙
    public void ImportBonesName(SkinnedMeshRenderer smr)
    {
        if (smr == null)
        {
            Debug.LogError("Not Find Component SkinnedMeshRenderer");
            return;
        }

        bonesName = new List<string>();


        foreach (Transform t in smr.bones)
        {
            // A null bone stops the import and keeps only the names gathered so far.
            if (t == null)
            {
                Debug.LogError("Not Find Bone Data:" + name);
                return;
            }

            bonesName.Add(t.name);            
        }
    }
}
