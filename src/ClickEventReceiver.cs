/*
 * Forwards input callbacks from its GameObject to a receiver object by SendMessage, passing itself
 * as the argument. If no receiver is assigned, Start looks up the root scene name and polls for an
 * object named "GUI@" plus that name, then sends OnCreate. Press events become OnPress or
 * OnRelease.
 */
using UnityEngine;
using System.Collections;

public class ClickEventReceiver : MonoBehaviour 
{
    public GameObject Reciver;

    // シーン名。検索用
    private string RootName = string.Empty;

    private void _SendMessage(string messageName)
    {
        if (Reciver == null)
        {
            Debug.LogWarning("Not Find Reciver:" + gameObject.name);
            return;
        }

        Reciver.SendMessage(messageName, gameObject);
    }

    void Awake()
    {

    }

    // Use this for initialization
    IEnumerator Start() 
    {
        if (string.IsNullOrEmpty(RootName))
        {
            RootName = iSceneMaster.FindRootSceneName(transform);
            
            if (string.IsNullOrEmpty(RootName))
            {
                Debug.LogError("Not Find RootName");
                Debug.Break();
            }
        }
                     
        if (Reciver == null)
        {         
            // Polls until the GUI object exists, so it may be created after this component. If no
            // match ever appears, the loop never ends.
            while(true)
            {
                Reciver = GameObject.Find("GUI@" + RootName);

                if (Reciver != null)
                    break;

                yield return new WaitForSeconds(iUtil.yieldTime);
            }
        }

        _SendMessage("OnCreate");
	}

    void OnClick()
    {
        _SendMessage("OnClick");   
    }
    
    void OnPress(bool isPressed)
    {
        // Only while the component is enabled; OnClick has no such check.
        if(enabled)
        if(isPressed)
        {
            _SendMessage("OnPress");
        }
        else
        {
            _SendMessage("OnRelease");
        }
    }

    void OnActivate()
    {

    }
}
