/*
 * Empty virtual handlers with the names and argument that ClickEventReceiver sends. Subclasses
 * override the ones they need.
 */
using UnityEngine;

// 自動では登録できない管理型
public class GUIEventManager : MonoBehaviour
{
    virtual public void OnCreate(GameObject gui) {}


    virtual public void OnClick(GameObject gui) {}

    
    virtual public void OnPress(GameObject gui) {}
   

    virtual public void OnRelease(GameObject gui) {}
    

    virtual public void OnActivate(GameObject gui) {}    
}
