/*
 * Shows the player's username, gem count and Joker token count in header labels, reading all three
 * from the current profile. Awake stores the last-awakened instance in a static field, so other
 * code can call UpdateValues, which just forwards to UpdateHeader.
 */
using UnityEngine;
using ServiceMessages;
using System.Linq;

public class LabelsManager : MonoBehaviour 
{
    public static LabelsManager instance;

    const float MANA_RELOAD_FACTOR = 500.0f;

    public string currentHeroId;
    public UILabel header_gems;
    public UILabel header_joker_tokens;
    public UILabel header_username;
    public Transform grid_buttons;
    void Awake()
    {
        instance = this;
    }

    public void UpdateValues()
    {
        UpdateHeader();
    }

    public void UpdateHeader()
    {
        header_username.text = PlayerProfile.Instance.data.pub.username;
        header_gems.text = PlayerProfile.Instance.data.gems.ToString();
		
		Token joker = PlayerProfile.Instance.data.tokens.Where(t => t.id == "Joker").FirstOrDefault();
		
		// A missing Joker entry and a quantity of zero or less both display "0".
		if(joker != null && joker.quantity > 0)
		{
			header_joker_tokens.text = joker.quantity.ToString();
		}
		else
		{
			header_joker_tokens.text = "0";
		}		
    }
}
