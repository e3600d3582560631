/*
 * Appends the enabled wood offers to matching traders' item lists and keeps the store's selected
 * index in step with that longer list. The selection prefix calls GetAvailableItems again, which
 * also runs the postfix, so it searches the same list the store buys from. The prefix skips the
 * original method only when it finds an index.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace MaderasMercaderes
{
    /// <summary>
    /// Agrega las ofertas personalizadas al inventario real del mercader.
    /// </summary>
    [HarmonyPatch(typeof(Trader), "GetAvailableItems")]
    internal static class Trader_GetAvailableItems_Patch
    {
        private static void Postfix(Trader __instance, ref List<Trader.TradeItem> __result)
        {
            if (__instance == null || __result == null)
                return;

            // A missing GameObject gives an empty name, which matches neither substring, so the
            // method exits.
            string traderName = __instance.gameObject != null ? __instance.gameObject.name.ToLowerInvariant() : string.Empty;

            bool isHaldor = traderName.Contains("haldor");
            bool isHildir = traderName.Contains("hildir");

            if (!isHaldor && !isHildir)
                return;

            foreach (WoodOffer offer in MaderasMercaderesPlugin.Offers)
            {
                if (!offer.Enabled.Value)
                    continue;

                // Non-positive config values become 1. For example, a price of 0 or -5 gives 1.
                int safePrice = Math.Max(1, offer.Price.Value);
                int safeStack = Math.Max(1, offer.Stack.Value);

                // Offers whose prefab is missing, or has no ItemDrop, are skipped silently.
                GameObject prefabObject = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(offer.Prefab) : null;
                if (prefabObject == null)
                    continue;

                ItemDrop itemDrop = prefabObject.GetComponent<ItemDrop>();
                if (itemDrop == null)
                    continue;

                // An item the trader already sells is left as it is. The configured price and
                // stack don't override it, and the item is never listed twice.
                bool alreadyExists = __result.Exists(item => item != null && item.m_prefab == itemDrop);
                if (alreadyExists)
                    continue;

                __result.Add(new Trader.TradeItem
                {
                    m_prefab = itemDrop,
                    m_price = safePrice,
                    m_stack = safeStack
                });
            }
        }
    }

    /// <summary>
    /// Busca el producto seleccionado por prefab y cantidad dentro de la misma lista que la interfaz está comprando.
    /// </summary>
    [HarmonyPatch(typeof(StoreGui), "GetSelectedItemIndex")]
    internal static class StoreGui_GetSelectedItemIndex_Patch
    {
        private static bool Prefix(StoreGui __instance, ref int __result)
        {
            try
            {
                if (__instance == null)
                    return true;

                Trader trader = Traverse.Create(__instance).Field("m_trader").GetValue<Trader>();
                Trader.TradeItem selected = Traverse.Create(__instance).Field("m_selectedItem").GetValue<Trader.TradeItem>();

                if (trader == null || selected == null || selected.m_prefab == null)
                    return true;

                List<Trader.TradeItem> items = trader.GetAvailableItems();
                if (items == null)
                    return true;

                // Matching on stack first picks the right entry when one prefab appears with
                // different stacks. If that fails, the first entry with the prefab is used.
                int index = items.FindIndex(item => item != null && item.m_prefab == selected.m_prefab && item.m_stack == selected.m_stack);
                if (index < 0)
                    index = items.FindIndex(item => item != null && item.m_prefab == selected.m_prefab);

                if (index < 0)
                    return true;

                __result = index;
                return false;
            }
            catch
            {
                // Any failure, such as the private fields being absent, falls back to the original
                // method.
                return true;
            }
        }
    }
}
