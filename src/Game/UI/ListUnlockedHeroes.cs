/*
 * Fills a grid with one slot per hero id and gives each slot that hero's avatar sprite. An empty
 * list returns at once and keeps the slots already in the grid. Otherwise the old slots are
 * destroyed, new ones are added, and the grid repositions.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

public class ListUnlockedHeroes : MonoBehaviour
{
	public UIGrid grid;
	public GameObject slot;
	
	public void init(List<string> unlocked_heroes)
	{
		if (unlocked_heroes.Count == 0)
			return;

		NGUITools.DestroyChildren(grid.transform);

		foreach(string hero in unlocked_heroes){
			GameObject instanceGo = NGUITools.AddChild(grid.gameObject, slot);
			instanceGo.GetComponentInChildren<UI2DSprite>().sprite2D = GetAvatar(hero);
		}
		
		grid.repositionNow = true;
	}

	private Sprite GetAvatar(string image)
    {
            // Returns null when nothing loads from this hero's path or when no loaded sprite has
            // the cardlong name.
            Sprite[] cardset = Resources.LoadAll<Sprite>("Avatars/avatar/" + image + "_avatar");
            if(cardset.Count() != 0){
                return cardset.FirstOrDefault(o => o.name == image + "_avatar_cardlong");
            }
        return null;
	}
}
