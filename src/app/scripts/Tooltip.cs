using UnityEngine;

public class Tooltip : MonoBehaviour
{
	public string text;
	public string tidText;
}
