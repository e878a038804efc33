/*
 * Component holding a Common.GameObject model built with null.
 */
using UnityEngine;

public class FakeModel : MonoBehaviour
{
	public Common.GameObject model = new Common.GameObject (null);
}
