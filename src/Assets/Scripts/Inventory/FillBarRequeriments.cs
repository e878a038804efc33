/*
 * Computes how far a unit or power-up upgrade is towards being affordable, as a 0-to-1 fill value
 * for progress bars. Tokens and materials are each weighted by their share of the total required
 * amount. The progress of each is capped at 1.
 */
using UnityEngine;
using ServiceMessages;
using Lanes;

public static class FillBarRequeriments
{
	public enum Type
	{
		Unit,
		Powerup,
	}

	/// <summary>
	/// Only the first material and first token entry of the cost bundle are counted. Example: needs
	/// 10 materials and 30 tokens, owns 20 and 15: material 2.0 capped to 1, token 0.5, weights
	/// 0.25 and 0.75, result 0.25*1 + 0.75*0.5 = 0.625.
	/// </summary>
	public static float  fillBar(string hero_name, Type type, bool isTotem = false)
	{
		Upgrade upgrade = Model.Unit.FindUpgrade (hero_name, PlayerProfile.Instance.data, Content.Parser);
		Bundle bundle = null;
		switch(type)
		{
		case Type.Unit:
			bundle = upgrade.cost;
			break;
		case Type.Powerup:
			// Power-ups use auto_cost when isTotem is set and powerup_cost otherwise.
			bundle = isTotem ? upgrade.auto_cost : upgrade.powerup_cost;
			break;
		}
		
		if(bundle == null)
		{
			// No cost bundle shows an empty bar.
			return 0;
		}

		int num_material = 0;
		int req_material = 0;
		if (bundle.materials.Count != 0)
		{
			string id = bundle.materials[0].id;
			num_material = UnitExtensions.GetNumMaterials(PlayerProfile.Instance.data, Content.Parser, id);
			req_material = bundle.materials[0].quantity;
		}

		int num_token = 0;
		int req_token = 0;
		if (bundle.tokens.Count != 0)
		{
			num_token = UnitExtensions.GetNumTokens(PlayerProfile.Instance.data, Content.Parser, hero_name);
			req_token = bundle.tokens[0].quantity;
		}

		float token_prog = req_token == 0? 0f : (float)num_token/(float)req_token;
		float material_prog = req_material == 0? 0f :(float)num_material/(float)req_material;

		float mat_prop = (float)((float)req_material/((float)req_material+(float)req_token));
		float tok_prop = 1f-mat_prop;

		if (token_prog > 1f) token_prog = 1f;
		if (material_prog > 1f) material_prog = 1f; 

		return tok_prop * token_prog + mat_prop * material_prog;
	}
}
