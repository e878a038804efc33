/*
 * Rebuilds the flag list on each enable: old children are destroyed and one button is made per
 * CountryFlags entry. Each button shows the localized name and a sprite named by the lowercased
 * id. Its SetFlag gets the controller, the flag id and its marker. The marker of the flag matching
 * the controller's FlagId is handed to the controller as the current one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FillFlags : MonoBehaviour{ // Crear el indicador de heroe/avatar seleccionado
	public GameObject flagButtonPrefab;
	public UIScrollView scrollView;
	public UserProfileController userProfileController;
	public int childDepth;
	
	private void OnEnable(){
		List<string> availableFlags = new List<string>();
		
		NGUITools.DestroyChildren(this.transform);
		
		foreach (var data in Lanes.Content.CountryFlags)
		{
			var go = NGUITools.AddChild(gameObject, flagButtonPrefab);
			var label = InGame.Utils.LocUtils.Localize(data.Value.name);
			
			availableFlags.Add(label);
			
			// The no-flag entry gets a fixed object name instead of one built from its label.
			go.name = data.Value.id == "NO_FLAG" ? "aaa_flag_noflag" : "flagSelect_"+label;
			
			go.GetComponent<UIDragScrollView>().scrollView = scrollView;	
			go.GetComponent<UIWidget>().depth = childDepth;
			
			var flag_icon = UnityExtension.GetChildByName(go, "flag_icon").GetComponent<UISprite>();
			flag_icon.spriteName = data.Value.id.ToLower(); 

			var text_region = UnityExtension.GetChildByName(go, "Region_Label").GetComponent<UILabel>();
			text_region.text = label;
			
			var currentMarker = UnityExtension.GetChildByName(go, "Current Flag");
			
			if (userProfileController.FlagId == data.Value.id)
			{
				userProfileController.CurrentFlagMarker = currentMarker;
			}
			
			SetFlag setflagbutton = go.GetComponent<SetFlag>();
			
			setflagbutton.userProfileController = userProfileController;
			setflagbutton.id = data.Value.id;
			setflagbutton.flagMarker = currentMarker; 
		}
		
		UIGrid grid = base.GetComponent<UIGrid>();
		grid.Reposition();
	}
}
