using UnityEngine;
using Mirror;

// A dropped stack of items lying in the world
public class ItemObject : NetworkBehaviour
{
    public Item item;
}
