/*
 * Holds background and episode colors plus UI color schemes. SetUIScheme pushes one scheme's four
 * colors into the global shader properties _ReplaceColorUI1 to _ReplaceColorUI4, which any shader
 * reading them picks up. The static instance is set in Awake, so other components should reach it
 * from Start or later.
 */
using UnityEngine;

public class ColorSwitcher : MonoBehaviour {
	public static ColorSwitcher instance = null;
	
	public Color MainMenuBGColor;
	public Color IngameBGColor;
	public Color[] EpisodeColors;


    [System.Serializable]
    public class ColorScheme
    {
        public Color black;
        public Color red;
        public Color green;
        public Color blue;
    }

    public ColorScheme[] UIColorSchemes;
    int currentUIScheme = 0;


    public ColorScheme[] UITextColorSchemes;
    int currentUITextScheme = 0;

    void Awake()
    {
        instance = this;
	}
	public void SetUIScheme(int index)
    {
        // A null array or an index outside 0..Length-1 leaves both the shader globals and
        // currentUIScheme untouched.
        if (UIColorSchemes == null) return;
        if (index < 0 || index >= UIColorSchemes.Length) return;

        Shader.SetGlobalColor("_ReplaceColorUI1", UIColorSchemes[index].black);
        Shader.SetGlobalColor("_ReplaceColorUI2", UIColorSchemes[index].red);
        Shader.SetGlobalColor("_ReplaceColorUI3", UIColorSchemes[index].green);
        Shader.SetGlobalColor("_ReplaceColorUI4", UIColorSchemes[index].blue);

        currentUIScheme = index;
    }

	
	
    /// <summary>
    /// Returns the scheme SetUIScheme chose last, scheme 0 before any. Throws if the array is empty.
    /// </summary>
    public ColorScheme GetCurrentUIColorScheme()
    {
		
        return UIColorSchemes[currentUIScheme];
    }

    public ColorScheme GetCurrentUITextColorScheme()
    {

        // Returns the first text scheme whatever is selected; throws if the array is empty.
        return UITextColorSchemes[0];
    }
}
