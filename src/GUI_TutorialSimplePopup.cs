/*
 * Shows a tutorial popup that moves the given game objects under goBtnBlack and places the text
 * box goMiddle a set distance from the first of them. Show records each object's parent, local
 * scale and local position in three lists that keep the same index order as the given list.
 * RestoreObjects uses these lists to put the objects back, and Update calls it before Hide on an
 * OK tap.
 */
using UnityEngine;
using System.Collections;
using System;

public class GUI_TutorialSimplePopup : GUI_Base
{
	public GameObject goMiddle;
	public GameObject goBtnOk;
	public Transform btnOk;
	public TextMesh textOk;

	public TextMesh textTitle;
	public TextMesh textText;

	System.Collections.Generic.List<GameObject> go_original_objects = new System.Collections.Generic.List<GameObject>();
	System.Collections.Generic.List<Transform> tr_original_parents = new System.Collections.Generic.List<Transform>();
	System.Collections.Generic.List<Vector3> original_scales = new System.Collections.Generic.List<Vector3>();
	System.Collections.Generic.List<Vector3> original_positions = new System.Collections.Generic.List<Vector3>();

	protected override void Update()
	{
		base.Update();

		if (GUI2D.Instance.tappedObject == null) return;

		if(GUI2D.Instance.tappedObject == btnOk)
		{
			SoundManager.Instance.Play(SoundManager.eSfx.Tap);

			RestoreObjects();

			GUI2D.Instance.StartCoroutine(Hide());
		}
	}

    /// <summary>
    /// This field is set by every Show call; when it is false the OK button stays hidden, so Update
    /// never sees an OK tap.
    /// </summary>
    [HideInInspector]
    public bool needOkButton = true;

	public IEnumerator Show(NewContent newContent, System.Collections.Generic.List<GameObject> go_objects, bool needOkButton = true, Action actionAfterShow = null)
	{
	    this.needOkButton = needOkButton;

		gameObject.SetActive(true);

		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);

		// goBtnBlack is shown only when a list of objects is passed.
		goBtnBlack.gameObject.SetActive(go_objects != null);
		goBtnOk.SetActive(false);

		transform.position = Vector3.down * 10000;

		textTitle.SetText(newContent.Title, 8, 370, 50);
		textText.SetText(newContent.Description, 8, 450, 240);

		textOk.SetText(Localization.Localize("BUTTON_ok"));

		OnGUILayoutChanged();

		tr_original_parents.Clear();
		go_original_objects = go_objects;
		if(go_objects != null)for(int i=0; i < go_objects.Count; i++)
		{
			GameObject temp = go_objects[i];
			if(temp.GetComponent<GUI_GoalComponent>() != null)
			{
				temp.GetComponent<GUI_GoalComponent>().StopAnimation();
			}
			tr_original_parents.Add(temp.transform.parent);
		}

		original_scales.Clear();
		if(go_objects != null)for(int i=0; i < go_objects.Count; i++)
		{
			GameObject temp = go_objects[i];
			original_scales.Add(temp.transform.localScale);
		}

		original_positions.Clear();
		if(go_objects != null)for(int i=0; i < go_objects.Count; i++)
		{
			GameObject temp = go_objects[i];
			original_positions.Add(temp.transform.localPosition);
		}

		goMiddle.transform.localPosition = new Vector3(0,0,-1);
		if(go_objects != null && go_objects.Count > 0)
		{
			// Parenting goMiddle to the first object, zeroing it and parenting it back leaves its
			// local position equal to that object's position in this popup's space, because
			// assigning Transform.parent keeps the world position.
			goMiddle.transform.parent = go_objects[0].transform;
			goMiddle.transform.localPosition = Vector3.zero;
			goMiddle.transform.parent = transform;
			
			int off = 400;
			switch(newContent.ID)
			{
				case eNewContent.loop2:
				{
					off = 650;
				}
				break;

				case eNewContent.bomb2:
				{
					off = 528;
				}
				break;

				case eNewContent.destructable_wall:
				{
					off = 500;
				}
				break;
				
				default:
				{}
				break;
			}
			
			// Both branches subtract 10000 and move off units away from the 10000 line. With the
			// default off of 400, a local y of 9800 becomes 9800 + 400 - 10000 = 200, and 10200
			// becomes 10200 - 400 - 10000 = -200.
			if(goMiddle.transform.localPosition.y < 10000)
			{
				goMiddle.transform.localPosition = new Vector3(0, goMiddle.transform.localPosition.y+off-10000, -1);
			}
			else
			{
				goMiddle.transform.localPosition = new Vector3(0, goMiddle.transform.localPosition.y-off-10000, -1);
			}
		}
		
		fadePercect = 0.5f;
        
		yield return Gamelogic.Instance.StartCoroutine(Show());

		if(go_objects != null)for(int i=0; i < go_objects.Count; i++)
		{
			// This runs only after the base Show has finished; reparenting keeps each object's
			// world position, and only its local z changes, to -1.
			go_objects[i].transform.parent = goBtnBlack.transform;

			Vector3 s = go_objects[i].transform.localPosition;
			s.z = -1;
			go_objects[i].transform.localPosition = s;
		}

		if(needOkButton)
		{
			yield return new WaitForSeconds(2);
		
			goBtnOk.SetActive(true);
		}

		if(actionAfterShow != null)actionAfterShow();

		while(gameObject.activeSelf)
		{
			yield return 0;
		}
	}

	public void RestoreObjects(bool needToPosition = true)
    {
	    if(GUI2D.Instance.guiIngame.isShown)GUI2D.Instance.guiIngame.ShowTutorialHand(null);

		// The parent is restored before scale and position because the saved values are local to
		// the original parent.
		if(go_original_objects != null)for(int i=0; i < tr_original_parents.Count ; i++)
		{
			go_original_objects[i].transform.parent = tr_original_parents[i];
		}

		if(go_original_objects != null)for(int i=0; i < original_scales.Count; i++)
		{
			go_original_objects[i].transform.localScale = original_scales[i];
		}

		if(needToPosition)
		{
			if(go_original_objects != null)for(int i=0; i < original_positions.Count; i++)
			{
				go_original_objects[i].transform.localPosition = original_positions[i];
			}
		}
		else
		{
			// Without repositioning, objects keep their place in the restored parent, and only
			// those with a Number component get their local z set back to 0.
			if(go_original_objects != null)
			{
				for(int i=0; i < go_original_objects.Count; i++)
				{
					if(go_original_objects[i].GetComponent<Number>() != null)
					{
						Vector3 v = go_original_objects[i].transform.localPosition;
						v.z = 0;
						go_original_objects[i].transform.localPosition = v;
					}
				}
			}
		}
	}
}
