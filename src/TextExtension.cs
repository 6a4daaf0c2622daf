/*
 * Gives a UI Text an outline by placing four copies of it, one unit off on each diagonal, in a new
 * container under the text's parent. The original text then moves into that container at its
 * center, so it keeps its world position.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TextExtension:MonoBehaviour {

	
	

	public List<Text> shadows;
	
	

	public void SetShadows(Text originalText, Color borderColor){
		// The outline is built only once: an existing shadows list skips the work. White counts as
		// no border and leaves shadows null, so a later call with another color can still build
		// it.
		if(shadows == null){
			
			if(borderColor != Color.white){
				GameObject container = new GameObject();
				container.transform.parent = originalText.transform.parent;
				container.transform.position = originalText.transform.position;
				container.transform.localScale = Vector3.one;
				
				
				shadows = new List<Text>();
				for(int i=0; i<4; i++){
					GameObject textHolder = new GameObject();
					Text ts = textHolder.AddComponent<Text>();
					ts.gameObject.layer = LayerMask.NameToLayer("UI");
					ts.transform.parent = container.transform;
					
					ts.alignment =  originalText.alignment;
					ts.rectTransform.anchoredPosition = originalText.rectTransform.anchoredPosition;
					ts.rectTransform.anchorMin = originalText.rectTransform.anchorMin;
					ts.rectTransform.anchorMax = originalText.rectTransform.anchorMax;
					
					// Copies color, font and layout settings but not the string itself; the
					// copies' text is not assigned here.
					ts.color = borderColor;
					ts.font = originalText.font;	
					ts.fontSize = originalText.fontSize;
					ts.fontStyle =  originalText.fontStyle; 
					ts.lineSpacing = originalText.lineSpacing; 
					ts.resizeTextMinSize = originalText.resizeTextMinSize;  
					ts.resizeTextMaxSize = originalText.resizeTextMaxSize;
					ts.resizeTextForBestFit = originalText.resizeTextForBestFit; 
					ts.rectTransform.sizeDelta =  originalText.rectTransform.sizeDelta; 
					
					ts.transform.localRotation = Quaternion.Euler(Vector3.zero);
					ts.transform.localScale = new Vector3(1f,1f,1f);
					
					switch(i){
					case 0: ts.transform.localPosition = new Vector3(1.0f,-1f,0.1f);break;
					case 1: ts.transform.localPosition = new Vector3(1.0f, 1f,0.1f);break;
					case 2: ts.transform.localPosition = new Vector3(-1f, 1f,0.1f);break;
					case 3: ts.transform.localPosition = new Vector3(-1f,-1f,0.1f);break;
					}
					
					shadows.Add(ts);
					
				}
				
				// Because it is reparented after the copies, the original becomes the container's
				// last child, so Unity UI draws it above them.
				originalText.transform.parent = container.transform;
				originalText.transform.localPosition = new Vector3(0f,0f,0f);
				
			}
		}
		
		
	}
	
	
	
}
