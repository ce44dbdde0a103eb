/*
 * Base class for screens handled by ViewManager. Each reports its width for lining up side menus
 * and may override lifecycle callbacks, which do nothing by default.
 */
using UnityEngine;

public abstract class View : MonoBehaviour {
    public abstract float GetViewWidth();

    virtual public void WasAdded() {}
    virtual public void WasShown() {}
    virtual public void WasForegrounded() {}
    virtual public void WasBackgrounded() {}
    virtual public void WasHidden() {}
    virtual public void WasRemoved() {}
    virtual public bool showDefaultClosePopupButton { get { return true; } }
}
