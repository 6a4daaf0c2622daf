/*
 * Shows one short, localized in-game callout and then removes itself. Show maps the message type
 * to a few localization keys, picks one at random, writes it into the main text and its four
 * shadow copies, plays the show animation and waits for it to finish. The game object is destroyed
 * at the end of every path, so an instance shows one message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUI_IngameMessage : MonoBehaviour
{
	public enum eType
	{
		levelCompleted,
		medium_chain,
		long_chain,
		epic_chain,
		loop,
		blasterception_small,
		blasterception_big,
		blaster_master
	}

	public GameObject	goAnim;

	public TextMesh		textMain;
	public TextMesh		textShadow1;
	public TextMesh		textShadow2;
	public TextMesh		textShadow3;
	public TextMesh		textShadow4;

	public Color		colorBase;
	public Color		colorFreeMove;

	public IEnumerator Show( eType type )
	{
		List<string> objects = new List<string>();

		// Only the loop message changes the tint; every other type uses colorBase, and the tint
		// goes to textMain alone, not to the shadows.
		Color c = colorBase;

		switch( type )
		{
		case eType.levelCompleted:
			objects.Add( Localization.Localize( "INGAMEMESSAGE_level_completed" ) );
			break;

		case eType.medium_chain:
			objects.Add( Localization.Localize( "INGAMEMESSAGE_nice" ) );
			objects.Add( Localization.Localize( "INGAMEMESSAGE_cool" ) );
			objects.Add( Localization.Localize( "INGAMEMESSAGE_great" ) );
			break;

		case eType.long_chain:
			objects.Add( Localization.Localize( "INGAMEMESSAGE_amazing" ) );
			objects.Add( Localization.Localize( "INGAMEMESSAGE_super" ) );
			break;

		case eType.epic_chain:
			objects.Add( Localization.Localize( "INGAMEMESSAGE_countless" ) );
			break;

		case eType.loop:
			c = colorFreeMove;
			objects.Add( Localization.Localize( "INGAMEMESSAGE_free_move" ) );
			break;

		case eType.blasterception_small:
			objects.Add( Localization.Localize( "INGAMEMESSAGE_bombastic" ) );
			break;

		case eType.blasterception_big:
			objects.Add( Localization.Localize( "INGAMEMESSAGE_fantastic" ) );
			break;

		case eType.blaster_master:
			objects.Add( Localization.Localize( "INGAMEMESSAGE_blaster_master" ) );
			break;
		}

		// The integer overload of Random.Range excludes its upper bound, so with the three
		// medium_chain words the index is 0, 1 or 2. An empty list, from a type outside the
		// switch, skips straight to Destroy.
		if( objects.Count > 0 )
		{
			string s = objects[Random.Range( 0, objects.Count )];

			if( s != null )
			{
				textMain.color = c;

				textMain.SetText( s );
				textShadow1.SetText( s );
				textShadow2.SetText( s );
				textShadow3.SetText( s );
				textShadow4.SetText( s );

				Animation anim = goAnim.GetComponent<Animation>();

				if( anim != null )
				{
					anim.Play( "Text_Show_01" );

					// Waiting for the clip length keeps the object alive until the animation ends;
					// without an Animation component the message is destroyed on the same frame.
					yield return new WaitForSeconds( anim.GetClip( "Text_Show_01" ).length );
				}
			}
		}

		Destroy( gameObject );
	}
}
