/*
 * Tints the attached TextMesh once at Start with one of four colors from ColorSwitcher's current
 * text scheme, chosen by the color field.
 */
using UnityEngine;

[RequireComponent (typeof (TextMesh))]
public class FontColor : MonoBehaviour {
	public enum ePaletteColor{PaletteBlack,PaletteRed,PaletteGreen,PaletteBlue}
	
	public ePaletteColor color;
	
	void Start () {
		
		// Needs a ColorSwitcher that has already run Awake; magenta remains only if color holds a
		// value outside the four cases.
		ColorSwitcher cs = ColorSwitcher.instance;
		
		Color cc  = Color.magenta;
		
		switch(this.color)
		{
		case ePaletteColor.PaletteBlack:cc = cs.GetCurrentUITextColorScheme().black;break;
		case ePaletteColor.PaletteRed:cc = cs.GetCurrentUITextColorScheme().red;break;
		case ePaletteColor.PaletteGreen:cc = cs.GetCurrentUITextColorScheme().green;break;
		case ePaletteColor.PaletteBlue:cc = cs.GetCurrentUITextColorScheme().blue;break;
		}
		
		TextMesh txt = this.GetComponent<TextMesh>();
		
		txt.color = cc;
		
	}
	
}
