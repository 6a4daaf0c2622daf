/*
 * Asks native iOS code to look for a pending deep link when the object awakes and each time the
 * app resumes. HandleDeepLink takes the part of a received URL after "://". DontDestroyOnLoad
 * keeps the handler alive across scene loads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class DeepLinkHandler : MonoBehaviour
{
    [DllImport("__Internal")]
    private static extern void _checkForDeepLink();

    public static void CheckForDeepLink()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            _checkForDeepLink();
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(this);
        CheckForDeepLink();
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            CheckForDeepLink();
        }
    }

    public void HandleDeepLink(string url)
    {
        var split = url.Split(new[] { "://" }, System.StringSplitOptions.None);
        
		var protocol = split[1];
        

        if (protocol == "ingame")
        {
        }
        else if (protocol == "fbpost")
        {
        }
        else if (protocol == "shop")
        { 
        }
		else if (protocol == "moregames")
		{ 
		}
        
    }
    
    
   static  Dictionary<string, int> gr;
  
}
