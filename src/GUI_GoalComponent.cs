using UnityEngine;

/// <summary>
/// One goal slot, on the HUD and on the level start popup: what is left of the goal, and while a
/// chain is drawn, what the chain would take off it.
/// </summary>
public class GUI_GoalComponent : MonoBehaviour
{
	public TextMesh textNumber;
	public TextMesh textConnectionSum;
	public GameObject goDone;
	public Animation anim;

	[HideInInspector]
	public LevelData.LevelGoal goal;

	public void Init(LevelData.LevelGoal goal)
	{
		InitForStart(goal);
		SetConnectionSum(0);
	}

	public void InitForStart(LevelData.LevelGoal goal)
	{
		this.goal = goal;
		textNumber.SetText((goal.type == LevelData.LevelGoal.eType.CountTo ? "" : "x") + goal.target);
		textConnectionSum.gameObject.SetActive(false);
		goDone.SetActive(false);
	}

	public void Refresh(LevelData.LevelGoal goal)
	{
		this.goal = goal;
		goDone.SetActive(goal.value >= goal.target);
		anim.Play();
	}

	/// <summary>
	/// Zero hides the preview.
	/// </summary>
	public void SetConnectionSum(int val)
	{
		textConnectionSum.gameObject.SetActive(val > 0);
		textConnectionSum.SetText("-" + val);
	}

	public void StopAnimation()
	{
		anim.Stop();
	}
}
