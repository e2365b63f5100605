// Stand-in for two small outside assets: SimpleSpritePacker (only SPSpriteInfo, which
// src/SimpleSpritePacker/SPAction.cs declares a field of) and the circular scrolling list UI
// control (global namespace: ListPositionCtrl, ListBox) that the character picker
// (src/CharacterScrollerHandler.cs) runs on; only the members src calls, plus what they need.
using System;
using UnityEngine;

namespace SimpleSpritePacker
{
    [Serializable]
    public class SPSpriteInfo
    {
    }
}

// One box of the circular list. listBoxID is its 1-based number, set in the scene.
public class ListBox : MonoBehaviour
{
    public int listBoxID;
}

// The circular list: the boxes sit in a ring of slots, one box per slot, slot 0 in the centre and
// the others boxGap apart on either side (box localPosition = slot * boxGap). At the start
// listBoxes[startCenteredBox] is centred, the boxes in array order around it, wrapping round the
// ring (CharacterScrollerHandler relies on the fourth box, index 3, being centred at first:
// moveContentBy(3 - k) centres box k). moveContentBy(n) scrolls the ring by n boxes: every box
// moves n slots forward, so the box n places before the centred one becomes centred.
public class ListPositionCtrl : MonoBehaviour
{
    public ListBox[] listBoxes;
    public Vector3 boxGap = new Vector3(0f, -100f, 0f);
    public int startCenteredBox = 3;

    private int[] _slots;

    void Start()
    {
        Layout();
    }

    public void moveContentBy(int boxCount)
    {
        Layout();
        for (int i = 0; i < _slots.Length; i++) _slots[i] = Wrap(_slots[i] + boxCount);
        Place();
    }

    // Puts the boxes in their starting slots, once (or again when the box list changed).
    void Layout()
    {
        int n = listBoxes == null ? 0 : listBoxes.Length;
        if (_slots != null && _slots.Length == n) return;
        _slots = new int[n];
        for (int i = 0; i < n; i++) _slots[i] = Wrap(i - startCenteredBox);
        Place();
    }

    // Slots run from -n/2 to n - n/2 - 1 round the ring.
    int Wrap(int slot)
    {
        int n = _slots.Length;
        int low = -(n / 2);
        return ((slot - low) % n + n) % n + low;
    }

    void Place()
    {
        for (int i = 0; i < _slots.Length; i++)
        {
            if (listBoxes[i] != null) listBoxes[i].transform.localPosition = boxGap * _slots[i];
        }
    }
}
