/*
 * Serializable multiplication sequence reply holding abacus and factor values.
 */
using System;

[Serializable]
public class SequenceMultiplyResponse
{
	public int abacus;
	public int factor;
}
