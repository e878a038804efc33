/*
 * Rebuilds a grid with one prefab entry per token and per material in a cost bundle, skipping zero
 * or negative quantities. Each entry shows an icon and "owned/needed", green when the player owns
 * enough and red otherwise.
 */
using UnityEngine;
using ServiceMessages;
using Common;
using Lanes;
using GameObject = UnityEngine.GameObject;
using Token = ServiceMessages.Token;

public class GridBundles : MonoBehaviour {

	public GameObject prefab;
	private UIGrid grid;
	
	/// <summary>
	/// Destroys existing children first so repeated calls do not stack entries; Reposition runs
	/// only after every entry is added.
	/// </summary>
	public void Initialize ( ServiceMessages.Bundle bundle, string heroName) {

		grid = GetComponent<UIGrid>();
		NGUITools.DestroyChildren (grid.transform);

		foreach (Token t in bundle.tokens) {

			if(t.quantity <= 0 ){ continue;}

			Debug.Log(heroName);

			GameObject g = NGUITools.AddChild(grid.gameObject, prefab);

			// The prefab must have children named "current_value" holding a UILabel and "icon"
			// holding a UISprite.
			UILabel current_value = g.transform.FindChild("current_value").GetComponent<UILabel>();
			UISprite icon = g.transform.FindChild("icon").GetComponent<UISprite>();

			icon.spriteName = t.id+"_token2d";
			int tokens_needed = t.quantity;

			// Token counts are looked up by hero name, not by the token's id; 7 owned of 5 needed
			// shows a green 7/5.
			SetTokenValue(heroName, tokens_needed, current_value);

		}
		foreach (ServiceMessages.Material m in bundle.materials){

			if(m.quantity <= 0){ continue;}

			GameObject g = NGUITools.AddChild(grid.gameObject, prefab);
			
			UILabel current_value = g.transform.FindChild("current_value").GetComponent<UILabel>();
			UISprite icon = g.transform.FindChild("icon").GetComponent<UISprite>();
			
			// The material icon comes from the bundle's own data, not from Content.Materials as in
			// ContainerHeroPowerup.
			icon.spriteName = m.icon;
			int num_needed =m.quantity;
			SetMaterialValue(m.id, num_needed, current_value);

		}

		grid.Reposition();		
	}

	private void SetTokenValue(string hero, int tokens_needed, UILabel label){

		int currentTokens = PlayerProfile.Instance.data.GetNumTokens(Content.Parser, hero);

		if(currentTokens >= tokens_needed){
			
			label.text = "[B5FF49FF]" + currentTokens.ToString() + "[FFFFFFFF]/" + tokens_needed.ToString();
		}
		else{
			
			label.text = "[D51D1DFF]" + currentTokens.ToString() + "[FFFFFFFF]/" +tokens_needed.ToString();
		}
	}
	private void SetMaterialValue(string mat_id, int materials_needed, UILabel label){
		
		int currentMaterials = PlayerProfile.Instance.data.GetNumMaterials(Content.Parser, mat_id);
		
		if(currentMaterials >= materials_needed){
			label.text = "[B5FF49FF]" + currentMaterials.ToString() + "[FFFFFFFF]/"+ materials_needed.ToString();
		}
		else{
			label.text = "[D51D1DFF]" + currentMaterials.ToString() + "[FFFFFFFF]/" + materials_needed.ToString();
		}
	}
}
