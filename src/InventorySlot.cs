/*
 * Displays one Item in a UI cell and forwards clicks to the shared Cursor. AddItem stores the item
 * and copies the cursor's placeholder flag when the cursor's placeholder refers to the same slot.
 * It then either blanks the cell or shows the item's icon and count. Placeholders are drawn at 20%
 * opacity with no count. Left presses go to the cursor's left-click handling, right presses to its
 * split, and middle presses are only logged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// Each slot only references the one item it displays. The Cursor handles sending items around.
public class InventorySlot : MonoBehaviour, IPointerDownHandler
{
    #region Settings
    private Color itemCountColor = Color.white;
    private Color itemCountColorFull = Color.yellow;
    #endregion

    #region References
    public Game game;
    public Cursor cursor;
    public Image itemIcon;
    public Item item;
    public Text itemCountText;
    #endregion
    
    public void AddItem(Item newItem)
    {
        item = newItem;
        
        // Placeholder state is held by the cursor, so it is copied in each time the cell is
        // refreshed for that slot.
        if (cursor.placeholder.slot.Equals(item.slot))
        {
            item.instanceData.placeholder = cursor.placeholder.instanceData.placeholder;
        }

        if (item.IsNull())
        {
            RemoveItem();
            return;
        }

        // Display the item's icon
        itemIcon.enabled = true;
        
        itemIcon.sprite = Resources.Load(item.internalData.spritePath, typeof(Sprite)) as Sprite;
        
        itemIcon.color = item.instanceData.placeholder ? new Color(1, 1, 1, 0.2f) : new Color(1, 1, 1, 1);

        if (itemCountText != null)
        {
            // Counts show only for stackable items. The text turns yellow once the count reaches
            // maxStackSize, for example 64 of 64.
            itemCountText.enabled = item.internalData.maxStackSize > 1 && !item.instanceData.placeholder;
            itemCountText.text = item.instanceData.count.ToString();
            itemCountText.color = item.instanceData.count < item.internalData.maxStackSize ? itemCountColor : itemCountColorFull;
        }
    }

    public void RemoveItem()
    {
        // Make it so the slot becomes empty
        itemIcon.sprite = null;
        itemIcon.enabled = false;
        if (itemCountText != null) itemCountText.enabled = false;
    }
    
    public void Enable() => gameObject.SetActive(true);
    public void Disable() => gameObject.SetActive(false);
    public bool HasItem() => !item.IsNull();

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnLeftClick();
        }
        else if (eventData.button == PointerEventData.InputButton.Middle)
        {
            OnMiddleClick();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            OnRightClick();
        }
    }
    
    void OnLeftClick() => cursor.OnLeftClick(this);

    void OnRightClick() => SplitPickUp();

    void OnMiddleClick() => Debug.Log("Middle click");
    
    // Pick up half of the items in this slot, and place the other half back in.
    void SplitPickUp() => cursor.OnRightClick(this);

    /// <summary>
    /// Acts on the press itself, through IPointerDownHandler, rather than waiting for release.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnLeftClick();
        }
        else if (eventData.button == PointerEventData.InputButton.Middle)
        {
            OnMiddleClick();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            OnRightClick();
        }
    }
}
