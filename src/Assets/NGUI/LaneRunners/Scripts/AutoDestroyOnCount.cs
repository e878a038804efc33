/*
 * Counts down and destroys its game object once count reaches zero or below.
 */
using UnityEngine;

public class AutoDestroyOnCount : MonoBehaviour
{
    public int count;

    public void Count()
    {
        count = count - 1;
        if (count <= 0)
        {
            Destroy(gameObject);
        }
    }
}
