using UnityEngine;

// A fire that warms and dries the players within its warmth distance
public class FireSource : Interactable {
    public float warmthDistance = 3;
    public float temperature = 200;
    public bool activated = true;

    public bool IsActivated() {
        return activated;
    }
}
