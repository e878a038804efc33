/*
 * Serializable pairing of a name string with a replacement Shader.
 */
using UnityEngine;

[System.Serializable]
public class ReplaceShader
{
	public string original;
	public Shader replacementShader;
}
