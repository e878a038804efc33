using UnityEngine;

public class HelpShiftManager : MonoBehaviour
{
	public static bool IsOpen { get; private set; }
}
