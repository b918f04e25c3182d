/*
 * Holds a game's name; the constructor sets it and it is read-only afterwards.
 */
namespace GameAnalyticsSDK
{
	public class Game
	{

		public Game(string name){
			Name = name;
		}
		public string Name {get; private set;}
	}
}
