/// <summary>
/// Power-ups to be given to the player.
/// </summary>
public class Reward
{
	public int PowerUp_Shuffle;
	public int PowerUp_Hammer;
	public int PowerUp_Joker;

	public int GetCount()
	{
		return PowerUp_Shuffle + PowerUp_Hammer + PowerUp_Joker;
	}
}
