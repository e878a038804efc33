/*
 * Static holder of the hero id that the profile components read and change.
 */
using UnityEngine;

public static class CurrentHero{
	
	private static string _id;
	
	public static string id{

		get{return _id;}
		set{_id = value;}
	}
	
}
