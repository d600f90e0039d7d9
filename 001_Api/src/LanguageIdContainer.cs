/*
 * Stores an integer id on a GameObject, 0 unless assigned elsewhere.
 */
using UnityEngine;

public class LanguageIdContainer : MonoBehaviour
{
    public int id = 0;
}
