/*
 * Stores a connection line's episode id and, on Set, gives the line a fixed local scale of 150 by
 * 256 by 1.
 */
using UnityEngine;

public class GUI_Level_Connection : MonoBehaviour
{
	public MeshRenderer	line;

	public Color		notActiveColor;

	private int			episodeId;

	public void SetEpisodeid( int episodeId )
	{
		this.episodeId = episodeId;
	}

	public void Set( bool isActiveConnection )
	{
		line.transform.localScale = new Vector3( 150f, 256f, 1f );
	}
}
