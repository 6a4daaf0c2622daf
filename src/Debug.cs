/// <summary>
/// Provides Log, LogWarning and LogError methods that all ignore their argument.
/// </summary>
public static class Debug
{
	public static void Log(object str) 
	{
	}
	
	public static void LogWarning(object str) 
	{
	}
	
	public static void LogError(object str) 
	{
	}
}
