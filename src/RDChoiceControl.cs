/*
 * Unity component that only stores an arrow object, UI text and Ink choice.
 */
using Ink.Runtime;
using RDTools;
using UnityEngine;
using UnityEngine.UI;

public class RDChoiceControl : MonoBehaviour {
	//Attributes
	public GameObject arrow;
	public Text text;
	public Ink.Runtime.Choice choice;
}
