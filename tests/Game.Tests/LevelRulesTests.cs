/*
 * Checks that the star count is how many of the limits 100, 200, 300 a score reaches: 99 gives 0,
 * 250 gives 2.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LevelRulesTests
{
	[Fact]
	public void StarsCountTheLimitsReachedInOrder()
	{
		LevelData ld = new LevelData("t", new Vector2(5, 5), 1, 4, 10, new List<LevelData.LevelGoal>(), new List<int> { 100, 200, 300 });
		Assert.Equal(0, ld.GetStarCount(99));
		Assert.Equal(2, ld.GetStarCount(250));
		Assert.Equal(3, ld.GetStarCount(300));
	}
}
