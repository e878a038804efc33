/*
 * Rebuilds the inventory grid each time the object is enabled. It clears the grid, adds piles for
 * three fixed materials, adds piles for every token name found in unit data, and then asks the
 * UIGrid to reposition. Quantities are split into piles of INVENTORY_PILE_SIZE, and items with no
 * stock appear as a single greyed entry drawn with the black-and-white atlas. Token and material
 * clicks arrive as Messenger events, which are registered in Awake and removed in OnDestroy, and
 * each opens the matching description popup.
 */
namespace Inventory
{
    using System.Collections.Generic;
    using System.Linq;
    using Lanes;
    using ServiceMessages;
    using UnityEngine;

    public class StorageController : MonoBehaviour
    {
        public GameObject grid;
        public GameObject gemsItem;
        public GameObject materialItem;
        public GameObject tokenItem;
        public GameObject popupTokenDescr;
        public GameObject popupMatDescr;
        public UIAtlas atlasBW;

        /// <summary>
        /// Cached by Populate before the Add methods read it, so those methods must only run after
        /// Populate has set it.
        /// </summary>
        PlayerProfileData profile;

        // Invoked when script is being loaded
        void Awake()
        {
            Messenger<string>.AddListener(MessengerEventsEnum.TOKEN_CLICKED, ShowPopUpTokenDescr);
            Messenger<string>.AddListener(MessengerEventsEnum.MATERIAL_CLICKED, ShowPopUpMatDescr);
        }

        void OnDestroy()
        {
            // Stop listening if this gets destroyed first
            Messenger<string>.RemoveListener(MessengerEventsEnum.TOKEN_CLICKED, ShowPopUpTokenDescr);
            Messenger<string>.RemoveListener(MessengerEventsEnum.MATERIAL_CLICKED, ShowPopUpMatDescr);
        }

        void OnEnable()
        {
            // Hidden on every enable, so a popup left open on the previous visit does not show
            // again.
            popupMatDescr.SetActive(false);
            popupTokenDescr.SetActive(false);

            Populate();
        }

        void Populate()
        {
            // The old children are removed first; without this, each re-enable would add a
            // duplicate set of entries.
            NGUITools.DestroyChildren(grid.transform);
            profile = PlayerProfile.Instance.data;

            // Add materials
            AddMaterial("NatureMat", materialItem);
            AddMaterial("FireMat", materialItem);
            AddMaterial("WaterMat", materialItem);

			// Add tokens
            AddUnitTokens();

            // Called after all children are added, so the grid lays out the full set at once.
            grid.GetComponent<UIGrid>().Reposition();
        }

        void AddMaterial(string name, GameObject prefab)
        {
			// Must be positive, because the quantity is divided by it below.
			var pile_size = Lanes.Content.Globals.GetInt("INVENTORY_PILE_SIZE");

            ServiceMessages.Material mat = profile.materials.Where(m => m.id == name).FirstOrDefault();
            if (mat != null && mat.quantity > 0)
            {
                // Example with quantity 23 and pile size 10: num_full is 2 and rest is 3, so the
                // loop runs three times and creates piles of 10, 10 and 3. A quantity of 20 gives
                // exactly two piles of 10.
                int num_full = mat.quantity / pile_size;
                int rest = mat.quantity % pile_size;

                for (int i = 0; i < num_full + (rest > 0 ? 1 : 0); ++i)
                {
                    var item = NGUITools.AddChild(grid, materialItem);
                    item.GetComponent<InventoryItem>().InitWithMaterial(mat, i >= num_full ? rest : pile_size, name);
                }
            }
            else
            {
                // A missing entry or a zero quantity still gets one greyed placeholder, so all
                // three materials always appear.
                var item = NGUITools.AddChild(grid, materialItem);
                item.GetComponent<InventoryItem>().InitWithMaterialZero(name,atlasBW);
            }
        }

        void AddUnitTokens()
        {
			var pile_size = Lanes.Content.Globals.GetInt("INVENTORY_PILE_SIZE");

            // Distinct keeps one entry per token name even when several units share it. Empty
            // names are skipped in both loops below.
            List<string> allTokens = Lanes.Content.UnitsData.Select(o => o.Value.token_name).Distinct().ToList();

            foreach (string token_name in allTokens)
            {
                if (token_name == string.Empty)
                    continue;

                var token = profile.tokens.Where(u => u.id == token_name).FirstOrDefault();
                if (token != null && token.quantity > 0)
                {
                    int num_full = token.quantity / pile_size;
                    int rest = token.quantity % pile_size;

                    for (int i = 0; i < num_full + (rest > 0 ? 1 : 0); ++i)
                    {
                        var item = NGUITools.AddChild(grid, tokenItem);
                        item.GetComponent<InventoryToken>().InitWithUnit(token_name, i >= num_full ? rest : pile_size);
                    }
                }
            }

            // The second pass adds greyed placeholders for unowned tokens, so they are added after
            // every owned token pile.
            foreach (string token_name in allTokens)
            {
                if (token_name == string.Empty)
                    continue;

                var token = profile.tokens.Where(u => u.id == token_name).FirstOrDefault();
                if (token == null || (token != null && token.quantity == 0))
                {
                    var item = NGUITools.AddChild(grid, tokenItem);
                    item.GetComponent<InventoryToken>().InitWithUnitZero(token_name,atlasBW);
                }
            }
        }

        public void ShowPopUpTokenDescr(string token_id)
        {
            // The popup is initialised with the clicked id before it is activated.
            popupTokenDescr.GetComponent<PopUpItemDescr>().Initialize(token_id);
            popupTokenDescr.SetActive(true);
        }

        public void ShowPopUpMatDescr(string mat_id)
        {
            popupMatDescr.GetComponent<PopUpItemDescr>().Initialize(mat_id);
            popupMatDescr.SetActive(true);
        }
    }

}
