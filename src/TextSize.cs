/*
 * Estimates the rendered width of TextMesh text by measuring each character alone through the
 * renderer's bounds and caching the widths. Measuring swaps textMesh.text for a while and puts it
 * back afterwards.
 */
using UnityEngine;
using System;
using System.Collections;

public class TextSize
{
	private Hashtable dict;
	private TextMesh textMesh;
	private Renderer renderer;
	
	public TextSize(TextMesh tm) {
		textMesh = tm;
		renderer = tm.GetComponent<Renderer>();
		dict = new Hashtable();
		getSpace();
	}
	
	private void getSpace(){
		string st = textMesh.text;
		textMesh.text = "a"; 
		float charWidth = renderer.bounds.size.x;
		textMesh.text = "a a";
		// The space is measured inside "a a": with "a" 0.5 wide and "a a" 1.4 wide, the space is
		// 0.4.
		float spaceWidth =  renderer.bounds.size.x - 2f*charWidth;
		
		dict.Add(' ',spaceWidth);
		dict.Add('a',charWidth);
		textMesh.text = st;
	}
	
	public float GetTextWidth(string s){
		// Removes hex color codes, color tag text and square brackets so that they add no width.
		s = System.Text.RegularExpressions.Regex.Replace(s, "#([a-fA-F0-9]{6}|[a-fA-F0-9]{3})", string.Empty);
		s = s.Replace("<color=",string.Empty);
		s = s.Replace("</color>",string.Empty);
		s = s.Replace("[",string.Empty);
		s = s.Replace("]",string.Empty);
		s = s.Trim();
		
		if(TextExtensions.needLog)Debug.Log("__s = " + s);
	
		char[] c = s.ToCharArray();
		float curWidth = 0;
	
		float longest = 0;
		char cc;
		string saved = textMesh.text;
		
		// Widths add up per line and the widest line is returned; for the lines "ab" and "c" with
		// each letter 0.5 wide, the result is 1.0.
		for(int i=0;i<c.Length;i++){
			cc = c[i];
			if(cc == '\n'){
			if(curWidth > longest)longest = curWidth;
				curWidth = 0;
			}
				
			if(cc != '\n'){ 
				if(dict.ContainsKey(cc)){
					curWidth += (float)dict[cc];
				} else {
					textMesh.text = string.Empty + cc;
					float cw = renderer.bounds.size.x;
					dict.Add(cc,cw);
					curWidth += cw;
				}
			}
		}
		
		
		if(curWidth > longest)longest = curWidth;
		
		textMesh.text = saved;
		
		return longest;
	}
	
	public float width {
		get {
			
			return GetTextWidth(textMesh.text);
		}
	}
	
	
	public float height {
		get {
			return renderer.bounds.size.y;
		}
	}
	
}
