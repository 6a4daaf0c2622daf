/*
 * Passes Chartboost credentials to a Java bridge object on Android. The constructor fetches that
 * object from the bridge class's static getInstance and keeps it in a static field. Instance
 * creates one wrapper on first use. Each setter forwards its string unchanged to a matching Java
 * method.
 */
using UnityEngine;

public class ChartboostConfig
{
    private static readonly string AndroidBridge = "com.supersonic.unity.androidbridge.AndroidBridge";
    private static ChartboostConfig mInstance;

    private static AndroidJavaObject _androidBridge;

    public ChartboostConfig()
    {
        // Each constructor call fetches the bridge again and overwrites the shared static field.
        // That includes calls made outside Instance.
        using (AndroidJavaClass jclass = 
            new AndroidJavaClass(AndroidBridge))
        {
            _androidBridge = jclass.CallStatic<AndroidJavaObject>("getInstance");
        }
    }

    public static ChartboostConfig Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new ChartboostConfig();
            }
            return mInstance;
        }
    }

    /// <summary>
    /// The app id and the signature go to separate Java methods, so a caller sets each one with its
    /// own call.
    /// </summary>
    public void setAppId(string appId)
    {
        _androidBridge.Call("setChartboostAppId", appId);
    }

    public void setAppSignature(string appSignature)
    {
        _androidBridge.Call("setChartboostAppSignature", appSignature);
    }
}
