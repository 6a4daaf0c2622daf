/*
 * Exposes the last awakened component as instance and calls CheckForIPodMusic on every enable and
 * every resume from pause.
 */
using UnityEngine;

public class IPodMusicPlugin : MonoBehaviour
{
	
    public static IPodMusicPlugin instance;
	
    void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        CheckForIPodMusic();
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            CheckForIPodMusic();
        }
    }

    public void CheckForIPodMusic()
    {
    }
}
