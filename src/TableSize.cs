/*
 * Pairs an area Rect with grid dimensions; the defaults are a 200 by 200 area and 2 by 2
 * dimensions.
 */
using UnityEngine;

public class TableSize
{
	public Rect area;
	public Vector2 dimensions;
	
	public TableSize(){
	 area = new Rect(0,0,200,200);
	 dimensions = new Vector2(2,2);
	}
	
	public TableSize(Rect _area,Vector2 _dimensions){
		area = _area;
		dimensions = _dimensions;
	}
}
