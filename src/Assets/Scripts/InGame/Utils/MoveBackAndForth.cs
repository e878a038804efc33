/*
 * Moves the object's local position by speed per second and ends a cycle every timeFwd seconds. It
 * then either snaps back by timeFwd × speed (jumpBack) or reverses speed for a ping-pong. With
 * reactivateChildrenEveryCycle, each cycle also turns all children off for one frame, then
 * restores their earlier active states.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class MoveBackAndForth : MonoBehaviour {
	
	public Vector3 speed = new Vector3(0, 0, 30);
    public float timeFwd = 2;
    public bool jumpBack = false;
    public bool reactivateChildrenEveryCycle = false;
	float timer = 0;


	void Start ()
	{
		timer = timeFwd;
	}

    IEnumerator ReactivateChildren()
    {
        Dictionary<GameObject, bool> childActiveState = new Dictionary<GameObject, bool>();
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i).gameObject;
            childActiveState.Add(child, child.activeSelf);
            child.SetActive(false);
        }
        yield return null;
        
        foreach (var kv in childActiveState)
            kv.Key.SetActive(kv.Value);
    }

    // Update is called once per frame
    void Update ()
	{
        if((timer -= Time.deltaTime) <= 0)
        {
            if (reactivateChildrenEveryCycle) StartCoroutine(ReactivateChildren());
            timer = timeFwd;
			if (jumpBack)
				gameObject.transform.localPosition -= timeFwd * speed;
			else
			{
				speed *= -1;
				gameObject.transform.localPosition += Time.deltaTime * speed;
			}
		} else
        	gameObject.transform.localPosition += Time.deltaTime * speed;
    }
}
