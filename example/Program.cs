// Plays the host's part: the game's item database, a trader and its store window, and the loader.
using System;
using System.Collections.Generic;
using HarmonyLib;
using MaderasMercaderes;
using UnityEngine;

internal static class Program
{
    private static void Main(string[] args)
    {
        // ObjectDB must hold the wood prefabs before the plugin is added, because AddComponent
        // runs the plugin's Awake immediately.
        ObjectDB objectDB = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        foreach (string prefab in new[] { "Wood", "FineWood", "RoundLog", "AncientBark", "YggdrasilWood" })
            objectDB.m_items.Add(new GameObject(prefab).AddComponent<ItemDrop>().gameObject);

        // The trader's name comes from the first argument. As the tests check, a name other than
        // Haldor(Clone) or Hildir(Clone) gets no wood rows.
        Trader trader = new GameObject(args.Length > 0 ? args[0] : "Haldor(Clone)").AddComponent<Trader>();
        // The trader already sells FineWood, so the FineWood offer is not added again.
        trader.m_items.Add(new Trader.TradeItem { m_prefab = objectDB.GetItemPrefab("FineWood").GetComponent<ItemDrop>(), m_price = 60, m_stack = 5 });

        GameObject loader = new GameObject("BepInEx_Manager");
        loader.AddComponent<MaderasMercaderesPlugin>();
        List<Trader.TradeItem> rows = PrintRows(trader);

        Traverse store = Traverse.Create(new GameObject("Store").AddComponent<StoreGui>());
        store.Field("m_trader").SetValue(trader);
        // The last row comes from the earlier listing, and the patched GetSelectedItemIndex
        // resolves it to its index.
        store.Field("m_selectedItem").SetValue(rows[rows.Count - 1]);
        Console.WriteLine("Índice de la última fila: " + store.Method("GetSelectedItemIndex").GetValue<int>());

        // Destroying the loader sends OnDestroy to the plugin, so the second listing shows only
        // the trader's own row.
        UnityEngine.Object.Destroy(loader);
        PrintRows(trader);
    }

    private static List<Trader.TradeItem> PrintRows(Trader trader)
    {
        Console.WriteLine("Inventario de " + trader.gameObject.name + ":");
        List<Trader.TradeItem> rows = trader.GetAvailableItems();
        foreach (Trader.TradeItem row in rows)
            Console.WriteLine("  " + row.m_prefab.gameObject.name + " x" + row.m_stack + " por " + row.m_price + " monedas");
        return rows;
    }
}
