/*
 * The same empty handler set as GUIEventManager, for receivers built on iGoSingleTone<T>, where T
 * is the deriving class.
 */
using UnityEngine;

// 自動では登録できない管理型
public class GUIEventManagerSingleTone<T> : iGoSingleTone<T> where T : iGoSingleTone<T>
{
    virtual public void OnCreate(GameObject gui) {}


    virtual public void OnClick(GameObject gui) {}

    
    virtual public void OnPress(GameObject gui) {}
   

    virtual public void OnRelease(GameObject gui) {}
    

    virtual public void OnActivate(GameObject gui) {}    
}
