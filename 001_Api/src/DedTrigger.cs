/*
 * Clicks play the animator greeting unless a queue is already playing.
 */
using UnityEngine;

public class DedTrigger : MonoBehaviour {

    void OnMouseDown()
    {
        if(SorobanAnimator.I.PlayingQueue)
            return;
        
        SorobanAnimator.I.Hello(null);
    }
}
