/*
 * Builds a grid entry for each reward in a gacha answer, and each entry scales in after a growing
 * delay. Hero unlocks are read per bundle, tokens and materials come from the bundles merged by
 * Bundle.Pack, and gems are summed across all bundles into one entry.
 */
using UnityEngine;

public class PopUpRewards : MonoBehaviour
{
	public GameObject reward_gems_prefab;
	public GameObject reward_unit_unlocked_prefab;
	public GameObject reward_tokens_prefab;
	public GameObject reward_materials_prefab;
	public UIGrid grid_rewards;
	public UIScrollView scrollView;

	private ServiceMessages.GachaAnswer ListOfRewards;

	public void SetReward(ServiceMessages.GachaAnswer reward, PlayerProfile profile)
	{
		ListOfRewards = reward;
		FillGrid();
	}

	void FillGrid()
	{
		// With no stored answer nothing is cleared or built, so the grid keeps its previous
		// entries.
		if (ListOfRewards == null)
		{
			Debug.Log("Error: Bundle is null");
			return;
		}

		// Reseteamos el panel de rewards para que este con el scroll arriba
		if(scrollView){
			scrollView.ResetPosition();
		}

		// Each entry's tween delay is delayStep times a counter that starts at 5 and rises by one
		// per entry of any kind. The first entry waits 1.5 s, the second 1.8 s, the third 2.1 s.
		float delayStep = 0.3f;
		
		int delay = 5;
		
		NGUITools.DestroyChildren(grid_rewards.transform);

		foreach (ServiceMessages.Bundle bundle in ListOfRewards.rewards)
		{
			foreach (string heroId in bundle.heroUnlocks)
			{
				GameObject go = NGUITools.AddChild(grid_rewards.gameObject, reward_unit_unlocked_prefab);
				go.transform.FindChild("name_label").gameObject.GetComponent<UILabel>().text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[heroId].name);
				GameObject avatar = go.transform.FindChild("avatar").gameObject;
				avatar.GetComponent<UI2DSprite>().sprite2D = Lanes.UnitExtensions.GetAvatarS(Model.Unit.FindUnit(heroId, PlayerProfile.Instance.data, false), Lanes.Avatar.Circle);
				go.GetComponent<TweenScale>().delay = delayStep*delay;
				delay++;
			}
		}

		ServiceMessages.Bundle packBundle = ServiceMessages.Bundle.Pack(ListOfRewards.rewards);

		foreach (ServiceMessages.Token token in packBundle.tokens)
		{
			// Entries with zero quantity are skipped and do not advance the delay counter.
			if (token.quantity != 0)
			{ 
				GameObject go = NGUITools.AddChild(grid_rewards.gameObject, reward_tokens_prefab);
				go.transform.FindChild("tokens_label").gameObject.GetComponent<UILabel>().text = InGame.Utils.LocUtils.Localize(Lanes.Content.Tokens[token.id].name);
				go.transform.FindChild("tokens_value").gameObject.GetComponent<UILabel>().text = "+"  + token.quantity;
				GameObject avatar = go.transform.FindChild("token/token_icon").gameObject;
				avatar.GetComponent<UISprite>().spriteName = token.id+"_token2d";
				go.GetComponent<TweenScale>().delay = delayStep*delay;
				delay++;
			}
		}

		foreach (ServiceMessages.Material material in packBundle.materials)
		{
			if (material.quantity != 0)
			{
				GameObject go = NGUITools.AddChild(grid_rewards.gameObject, reward_materials_prefab);
				go.transform.FindChild("Materials_value").gameObject.GetComponent<UILabel>().text = "+" + material.quantity;
                go.transform.FindChild("Materials_label").gameObject.GetComponent<UILabel>().text = InGame.Utils.LocUtils.Localize(material.tid_name);
				go.transform.FindChild("icon").GetComponent<UISprite>().spriteName = Lanes.Content.Materials[material.id].icon; 
				go.GetComponent<TweenScale>().delay = delayStep*delay;
				delay++;
			}
		}

		//Gemas
		int gems = 0;
		// Gems are summed from the unpacked bundles, so bundles of 10 and 5 gems show a single +15
		// entry. A total of zero adds no entry.
		foreach (ServiceMessages.Bundle bundle in ListOfRewards.rewards)
		{
			if (bundle.gems != 0)
			{
				gems += bundle.gems;
			}
		}
		
		if (gems != 0)
		{
			GameObject go = NGUITools.AddChild(grid_rewards.gameObject, reward_gems_prefab);
			go.transform.FindChild("gems_value").gameObject.GetComponent<UILabel>().text = "+" + gems.ToString(); 
			go.GetComponent<TweenScale>().delay = delayStep*delay;
			delay++;
		}


		// Repositioning before the second reset lets that reset act on the new children's final
		// layout.
		grid_rewards.Reposition();

		// Reseteamos el panel de rewards para que este con el scroll arriba
		if(scrollView){
			scrollView.ResetPosition();
		}
	}
}
