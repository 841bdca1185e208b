/// <summary>
/// Lists the game modes; NONE comes first, so it is the default value of the enum.
/// </summary>
public enum GameMode
{
	NONE,
	Deathmatch,
	Team_Deathmatch
}
