/*
 * Pairs a special kind with a count that is copied into both count fields; chance starts at 0.
 */
using UnityEngine;

public class SpecialItemToGenerate {
	public Number.eSpecial special;
	public int countGenerate;
	public float chance;
	public int countGenerateTotal;
	
	public SpecialItemToGenerate(Number.eSpecial s,int cnt)
	{
		special = s; countGenerate =countGenerateTotal = cnt; chance = 0;
		
	}

	
}
