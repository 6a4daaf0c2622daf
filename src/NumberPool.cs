using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the board's numbers for reuse; new ones are made from Gamelogic's number prefab.
/// </summary>
public class NumberPool : SA_Singleton<NumberPool>
{
	private List<Number> numbers = new List<Number>();

	public Number Get()
	{
		foreach (Number n in numbers)
		{
			if (!n.gameObject.activeSelf)
				return n;
		}

		Number number = Instantiate(Gamelogic.Instance.numberPrefab) as Number;
		number.transform.parent = transform;
		numbers.Add(number);
		return number;
	}

	public void Put(Number n)
	{
		n.Deactivate();
	}
}
