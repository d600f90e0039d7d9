/*
 * Serializable topic wrapper holding an array of integer topic ids.
 */
using System;

[Serializable]
public class Topic
{

	public int[] data;
}
