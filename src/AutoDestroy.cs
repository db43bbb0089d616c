/*
 * Destroys the GameObject this component is on, eight seconds after the component's Start runs,
 * using a coroutine.
 */
using System.Collections;
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{

	void Start()
	{
		StartCoroutine(OnAutoDestroy());
	}

	void Update()
	{
	}

	IEnumerator OnAutoDestroy()
	{
		yield return new WaitForSeconds(8);
		Destroy(gameObject);
	}
}
