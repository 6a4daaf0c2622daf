/*
 * Passes an AppLovin SDK key to a Java bridge object on Android. The constructor fetches that
 * object from the bridge class's static getInstance and stores it in a static field. Instance
 * builds one wrapper lazily, and setSdkKey forwards the key by a Java method call.
 */
using UnityEngine;

public class AppLovinConfig
{
    private static readonly string AndroidBridge = "com.supersonic.unity.androidbridge.AndroidBridge";
    private static AppLovinConfig mInstance;

    private static AndroidJavaObject _androidBridge;

    public AppLovinConfig()
    {
        // The class must be loadable by AndroidJavaClass, so this works only in an Android player.
        // Every direct constructor call fetches the bridge again and overwrites the shared static
        // field.
        using (AndroidJavaClass jclass = 
            new AndroidJavaClass(AndroidBridge))
        {
            _androidBridge = jclass.CallStatic<AndroidJavaObject>("getInstance");
        }
    }

    public static AppLovinConfig Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new AppLovinConfig();
            }
            return mInstance;
        }
    }

    public void setSdkKey(string key)
    {
        _androidBridge.Call("setAppLovinSDKKey", key);
    }
}
