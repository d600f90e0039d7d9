/*
 * Base for replay components: accepting or denying a replay both deactivate it unless a subclass
 * overrides them.
 */
using UnityEngine;

public abstract class Replay : MonoBehaviour, IReplay
{
    public abstract bool IsReplay { get; }

    public virtual void OnAcceptReplay()
    {
        DeactivateReplay();
    }

    public virtual void OnDenyReplay()
    {
        DeactivateReplay();
    }

    protected abstract void DeactivateReplay();
}
