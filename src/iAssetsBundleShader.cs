/*
 * Re-resolves the shaders of the listed materials by name, so materials loaded from asset bundles
 * get the matching shader returned by Shader.Find.
 */
using UnityEngine;

public class iAssetsBundleShader : MonoBehaviour {
    public Material[] BundleInMaterials;

	void Start () {
        for (int i = 0; i < BundleInMaterials.Length; i++)
        {
            BundleInMaterials[i].shader = ReplaceShader(BundleInMaterials[i]);
            Debug.LogWarning("Replace Find Shader:" + BundleInMaterials[i].name);
        }
	}

    public static Shader ReplaceShader(Material m) {
        Material temp = new Material(m);
        //필요한 쉐이더 이름 가져오기
        string sName = temp.shader.name;
        //쉐이더를 새로 로드시켜 연결
        temp.shader = Shader.Find(sName);
        // Destroy is deferred to the end of the frame, so temp.shader can still be read below.
        Destroy(temp);
        if (temp.shader == null)
        {
            Debug.LogError("Not Find Shader : " + sName);

            return null;
        }
        return (temp.shader);
    }

}
