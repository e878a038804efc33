using UnityEngine;
using ServiceMessages;

/// <summary>
/// The clan search: suggested clans as it opens, then the clans whose name holds the text typed, a SlotClan row each.
/// </summary>
public class PanelClanSearch : MonoBehaviour
{
	public UIInput input;
	public UIGrid grid;
	public GameObject slotClan;

	void OnEnable()
	{
		Lanes.ClientSession.instance.OnMessage += OnMessage;
		Lanes.ClientSession.instance.Send(Model.Clans.SUGGEST_CLAN);
	}

	void OnDisable()
	{
		Lanes.ClientSession.instance.OnMessage -= OnMessage;
	}

	public void search()
	{
		if (!string.IsNullOrEmpty(input.value))
		{
			Lanes.ClientSession.instance.Send(Model.Clans.SEARCH_CLAN, input.value);
		}
	}

	void OnMessage(Message m)
	{
		if (m.Type == Model.Clans.SEARCH_CLAN || m.Type == Model.Clans.SUGGEST_CLAN)
		{
			ClanInfoList list = new ClanInfoList();
			list.ParseFromMessage(m);
			NGUITools.DestroyChildren(grid.transform);
			foreach (ClanInfo info in list.clan_info)
			{
				GameObject child = NGUITools.AddChild(grid.gameObject, slotClan);
				child.name = info.id;
				child.GetComponent<SlotClan>().init(info);
			}
			grid.repositionNow = true;
		}
	}
}
