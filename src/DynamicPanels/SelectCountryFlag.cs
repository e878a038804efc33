/*
 * Fills a scrollable grid with one CountryFlag item per Content.CountryFlags entry except NO_FLAG.
 * Items are created on the first enable and reused from the pool after that. currentFlag turns on
 * the selected marker of one item after the frame ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanes;

public class SelectCountryFlag : MonoBehaviour 
{
	public GameObject countryFlag;
	
	public UIScrollView scroll;
	
	public UIGrid grid;
	
	List<GameObject> flagsPool = new List<GameObject>();
		
	void Awake()
	{
		NGUITools.DestroyChildren(grid.transform);
	}
	
	void OnEnable() 
	{
		init();
		
	}
	
	void init() 
	{
		scroll.ResetPosition();
		
		foreach(var flag in Content.CountryFlags)
		{
			GameObject go = null;
			if(flag.Value.id == "NO_FLAG") continue;
			// The pool counts as full at table size minus one, for the skipped NO_FLAG entry.
			// After that, items are found by name, which was set to the flag id.
			if(flagsPool.Count < Content.CountryFlags.Count-1)
			{
				go = NGUITools.AddChild(grid.gameObject, countryFlag	);
				go.name = flag.Value.id;
				go.GetComponent<CountryFlag>().Clickable = true;
				go.GetComponent<CountryFlag>().init(flag.Value.id, true, CountryFlag.textPos.Down);
				flagsPool.Add(go);
			} 
			else 
			{
				go = flagsPool.Find(u => u.name == flag.Value.id);
				go.transform.parent = grid.transform;
			}
		}
		grid.repositionNow = true;
		scroll.ResetPosition();
	}
	
	public void currentFlag(string id) 
	{
		StartCoroutine(activeCurrentFlag(id));
	}
	
	/// <summary>
	/// The selected marker is only turned on here; no other item's marker is turned off.
	/// </summary>
	IEnumerator activeCurrentFlag(string id) 
	{	
		yield return new WaitForEndOfFrame();

		GameObject obj = flagsPool.Find(u=> u.name == id);
		obj.GetComponent<CountryFlag>().selected.SetActive(true);
		

	}
}
