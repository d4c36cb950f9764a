/*
 * Empty Start and Update, so this component does nothing at runtime.
 */
using UnityEngine;

public class DataPathTest : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
