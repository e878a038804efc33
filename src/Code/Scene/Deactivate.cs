/*
 * Deactivates its object when Do is called, at once for a zero or negative delay, otherwise after
 * delay seconds through a coroutine.
 */
using UnityEngine;
using System.Collections;

public class Deactivate : MonoBehaviour
{
    public float delay = 0;
    IEnumerator DeactivateAfter(float t)
    {
        yield return new WaitForSeconds(t);
        gameObject.SetActive(false);
    }
    public void Do()
    {
        if (delay > 0)
            StartCoroutine(DeactivateAfter(delay));
        else
            gameObject.SetActive(false);
    }
    
}
