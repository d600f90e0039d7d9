/*
 * Maps screen formats to camera anchor transforms, so one logical camera place can have a
 * different pose for each screen format.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class RatioPlacePair
{
    [SerializeField]
    private ScreenFormat ratio;
    public ScreenFormat Ratio => ratio;
    
    [SerializeField]
    private Transform place;
    public Transform Place => place;
}

[Serializable]
public class CameraPlaces
{
    [SerializeField]
    private List<RatioPlacePair> ratio2places = new List<RatioPlacePair>();

    public RatioPlacePair GetByRatio(ScreenFormat ratio)
    {
        for (int i = 0; i < ratio2places.Count; i++)
        {
            if (ratio2places[i].Ratio.Equals(ratio))
                return ratio2places[i];
        }

        // When no format matches, entry 0 is used only if both it and its Place exist. An empty
        // list or a missing first place returns null.
        if(ratio2places.Count > 0 && ratio2places[0] != null && ratio2places[0].Place != null)
            return ratio2places[0];

        return null;
    }
}
