/// <summary>
/// How a round ended; none, the default, while it is still running.
/// </summary>
public enum eGameOverState
{
	none,
	success,
	fail_no_more_moves,
	fail_bomb_explosion,
	fail_no_available_connections
}
