using UnityEngine;

public class CellIndex
{
	public int i;
	public int j;
	
	public CellIndex(int ii,int jj){
		this.i = ii;this.j = jj;
	}


	
	/// <summary>
	/// Throws for a non-CellIndex and for null.
	/// </summary>
	public  override  bool Equals(object obj){
		return ((CellIndex)obj).i == this.i && ((CellIndex)obj).j == this.j ;
	}
	
	public  bool Equals(CellIndex c){
		return ( (c.i == this.i && c.j ==this.j) );
	}
	
	
	/// <summary>
	/// Unique only while j is between 0 and 99. For example, (1,5) gives 105, and (0,105) gives the
	/// same.
	/// </summary>
	public  override int GetHashCode(){
		return this.i*100 + this.j;
	}
	
	public  override string ToString(){
		return ("(" + this.i + " " + this.j + ")");
	}
	
	/// <summary>
	/// Compares by value and handles null on either side.
	/// </summary>
	public static bool operator == (CellIndex a, CellIndex b) {
		// If both are null, or both are same instance, return true.
		if (System.Object.ReferenceEquals(a, b))
		{
			return true;
		}
		
		// If one is null, but not both, return false.
		if (((object)a == null) || ((object)b == null))
		{
			return false;
		}
		
		// Return true if the fields match:
		return a.i == b.i && a.j == b.j;
	}
	
	public static bool operator !=(CellIndex a, CellIndex b){

		// If both are null, or both are same instance, return false.
		if (System.Object.ReferenceEquals(a, b))
		{
			return false;
		}
		
		// If one is null, but not both, return true.
		if (((object)a == null) || ((object)b == null))
		{
			return true;
		}
		
		// Return true if the fields differ:
		return a.i != b.i || a.j != b.j;

		
	}

}
