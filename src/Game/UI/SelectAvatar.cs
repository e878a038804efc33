/*
 * Builds one avatar button per unit in the player's profile each time this object is enabled,
 * reusing pooled buttons found by object name. A button is enabled and drawn from the color atlas
 * only when a claimed achievement rewards an avatar whose name ends with that unit's name;
 * otherwise it uses the black-and-white atlas. The button matching the profile's current avatar is
 * framed, and the scroll view moves toward its row.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class FillAvatarSelectors : MonoBehaviour{ // Crear el indicador de heroe/avatar seleccionado
	public GameObject avatarButtonPrefab;
	public UIScrollView scrollView;
	public SetSelectedAvatar setSelectedAvatar;
	public int childDepth;
	public UIAtlas atlasBW;
	public UIAtlas atlasColor;

	private List<UnityEngine.GameObject> cardsPool = new List<UnityEngine.GameObject>();
	private List<string> availableAvatars = new List<string>();

	private void OnEnable(){
		scrollView.ResetPosition();
		UserProfileController userProfileController = UserProfileController.Instance;
		
		string selectedAvatarName = userProfileController.avatar.AvatarName;
		int cont = 0;
		int selectedAvatarBtnPos = 0;

		ServiceMessages.PlayerProfileData datos = PlayerProfile.Instance.data;
		
		// COMPROBAMOS AVATARES DISPONIBLES
		availableAvatars = datos.achievements.Where(a => a.claimed && Lanes.Content.Achievements.ContainsKey(a.id)).SelectMany(a => Lanes.Content.Achievements[a.id].reward.avatars).ToList();
		
		foreach(ServiceMessages.Unit data in datos.units){
			UnityEngine.GameObject cardInstance = null;
			ServiceMessages.Unit unit = Model.Unit.FindUnit(data.name, datos, false);

			// Pooled buttons persist across enables, so a unit seen before reuses its button and
			// is only re-parented. Its name and depth are set only once.
			cardInstance = cardsPool.Find(u => u.name == "avatarSelect_" + data.name);
			if(cardInstance == null){
				cardInstance = NGUITools.AddChild(base.gameObject,avatarButtonPrefab);
				cardInstance.name = "avatarSelect_" + data.name;
				NGUITools.AdjustDepth(cardInstance, childDepth);
				cardsPool.Add(cardInstance);
			}
			else{
				cardInstance.transform.parent = base.gameObject.transform;
			}

			var avatarSprite = UnityExtension.GetChildByName(cardInstance, "sprite_avatar_circle").GetComponent<UISprite>();
			avatarSprite.spriteName = unit.name + "_avatar_long";

			bool isUnlocked = availableAvatars.Exists(e => e.EndsWith(unit.name));
			var selectAvatarButton = cardInstance.GetComponent<SelectAvatar>();
			avatarSprite.atlas = isUnlocked ? atlasColor : atlasBW;
			cardInstance.GetComponent<UIButton>().isEnabled = isUnlocked;
			selectAvatarButton.bgUnlocked.SetActive(isUnlocked);

			selectAvatarButton.avatarName = unit.name;
			selectAvatarButton.setSelected = setSelectedAvatar;
			cardInstance.GetComponent<UIDragScrollView>().scrollView = scrollView; 

			if(selectedAvatarName == selectAvatarButton.avatarName){
				selectAvatarButton.frameOn();
				selectedAvatarBtnPos = cont;
			}
			
			cont++;
		}
		
		UIGrid grid = base.GetComponent<UIGrid>();
		grid.repositionNow = true;
		scrollView.SetDragAmount(0, 0, true);
		scrollView.RestrictWithinBounds(true);
		// Turns the button index into a row and moves by cellHeight times (row - 2). Index 13 with
		// 4 per line gives row 3 and a move of one cell height; rows below 2 give a negative move.
		selectedAvatarBtnPos /= grid.maxPerLine;
		scrollView.MoveRelative(new Vector3(0, grid.cellHeight * (selectedAvatarBtnPos - 2), 0));
	}
}
