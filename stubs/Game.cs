// Stand-in for the game's item database, trader and store window: the members that the plugin
// calls and the item lists they read.
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name)
    {
        return m_items.Find(item => item.name == name);
    }
}

public class ItemDrop : MonoBehaviour
{
}

public class Trader : MonoBehaviour
{
    public class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack;
        public int m_price;
    }

    public List<TradeItem> m_items = new List<TradeItem>();

    public List<TradeItem> GetAvailableItems()
    {
        return new List<TradeItem>(m_items);
    }
}

public class StoreGui : MonoBehaviour
{
    private Trader m_trader;
    private Trader.TradeItem m_selectedItem;

    private int GetSelectedItemIndex()
    {
        return m_trader.GetAvailableItems().IndexOf(m_selectedItem);
    }
}
