/*
 * Holds a studio's name, id and game list, with static helpers that turn studios or their games
 * into arrays of display names. By default each array starts with a "-" placeholder, so result
 * entry i + 1 matches list item i.
 */
using System.Collections.Generic;
namespace GameAnalyticsSDK
{
	public class Studio
	{

		public Studio(string name, string id, List<Game> games){
			Name = name;
			ID = id;
			Games = games;
		}
		public string Name {get; private set;}
		public string ID {get; private set;}
		public List<Game> Games {get; private set;}

		public static string[] GetStudioNames(List<Studio> studios, bool addFirstEmpty = true){

			// A null list gives only the placeholder.
			if(studios == null)
				return new string[]{"-"};

			if(addFirstEmpty){
				string[] names = new string[studios.Count + 1];
				names[0] = "-";
				string space = string.Empty;

				for(int i = 0; i < studios.Count; i++){
					names[i + 1] = studios[i].Name + space;
					// Each later name gets one more trailing space, so equal names produce
					// different strings. For example, "A", "A" becomes "A", "A ".
					space += " ";
				}

				return names;
			}else{

				string[] names = new string[studios.Count];
				string space = string.Empty;

				for(int i = 0; i < studios.Count; i++){
					names[i] = studios[i].Name + space;
					space += " ";
				}

				return names;
			}
		}

		/// <summary>
		/// index must be a valid position in studios. A null list or null Games gives only the
		/// placeholder.
		/// </summary>
		public static string[] GetGameNames(int index, List<Studio> studios){

			if(studios == null || studios[index].Games == null)
				return new string[]{"-"};

			string[] names = new string[studios[index].Games.Count + 1];
			names[0] = "-";
			string space = string.Empty;

			for(int i = 0; i < studios[index].Games.Count; i++){
				names[i + 1] = studios[index].Games[i].Name + space;
				space += " ";
			}

			return names;
		}
	}
}
