/*
 * Downloads a texture from a URL on its own GameObject and reports it through OnLoad, which gets
 * null when the request reports an error.
 */
using System;
using UnityEngine;
using System.Collections;

public class WWWTextureLoader : MonoBehaviour
{
    private string _url;
    /// <summary>
    /// The empty default handler lets OnLoad be raised when it has no subscribers.
    /// </summary>
    public event Action<Texture2D> OnLoad = (a) => { };

    public static WWWTextureLoader Create()
    {
        return new GameObject("WWWTextureLoader").AddComponent<WWWTextureLoader>();
    }
    public void LoadTexture(string url)
    {
        _url = url;
        StartCoroutine(LoadCoroutin());
    }

    IEnumerator LoadCoroutin()
    {
        var www = new WWW(_url);
        yield return www;
        if (www.error == null)
        {
            OnLoad(www.texture);
        }
        else
        {
            OnLoad(null); 
        }
        www.Dispose();
    }
}
