/*
 * Registers the plugin, binds one configurable wood offer per prefab and applies the Harmony
 * patches that read them. Awake fills the static Offers list before PatchAll. Each offer keeps its
 * ConfigEntry objects, so the patches read the current Value on every call.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace MaderasMercaderes
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class MaderasMercaderesPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.tuusuario.maderasmercaderes";
        public const string PluginName = "MaderasMercaderes";
        public const string PluginVersion = "0.1.0";

        internal static MaderasMercaderesPlugin Instance;
        private Harmony _harmony;

        /// <summary>
        /// Filled once by ConfigureOffers. The trader patch walks it in this order, so this order
        /// decides how the offers are appended to a trader's items.
        /// </summary>
        internal static readonly List<WoodOffer> Offers = new List<WoodOffer>();

        private void Awake()
        {
            Instance = this;
            // Offers are bound before patching, so no patched method runs against an empty list.
            ConfigureOffers();

            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll();

            Logger.LogInfo("MaderasMercaderes cargado. Las ofertas se agregan al inventario de los mercaderes cuando la API del juego las expone.");
        }

        private void OnDestroy()
        {
            // Removes only the patches registered under this plugin's id.
            _harmony?.UnpatchAll(PluginGuid);
        }

        private void ConfigureOffers()
        {
            AddOffer("Wood", "Madera común", 10, 20);
            AddOffer("FineWood", "Madera noble", 20, 10);
            AddOffer("RoundLog", "Madera maciza", 20, 10);
            AddOffer("AncientBark", "Corteza antigua", 25, 10);
            AddOffer("YggdrasilWood", "Madera de Yggdrasil", 30, 10);
        }

        private void AddOffer(string prefab, string displayName, int defaultPrice, int defaultStack)
        {
            // Keys come from the prefab name. For example, "Wood" gives Wood_Activar, Wood_Precio
            // and Wood_Cantidad in the Ofertas section. Defaults apply only when the config has no
            // value yet.
            ConfigEntry<bool> enabled = Config.Bind("Ofertas", prefab + "_Activar", true, "Permite comprar este tipo de madera.");
            ConfigEntry<int> price = Config.Bind("Ofertas", prefab + "_Precio", defaultPrice, "Precio en monedas por paquete. Debe ser mayor que cero.");
            ConfigEntry<int> stack = Config.Bind("Ofertas", prefab + "_Cantidad", defaultStack, "Unidades de madera que recibís por compra.");
            Offers.Add(new WoodOffer(prefab, displayName, enabled, price, stack));
        }
    }

    /// <summary>
    /// Holds one offer. Price and stack are not clamped here; the trader patch raises values below
    /// 1.
    /// </summary>
    internal sealed class WoodOffer
    {
        internal readonly string Prefab;
        internal readonly string DisplayName;
        internal readonly ConfigEntry<bool> Enabled;
        internal readonly ConfigEntry<int> Price;
        internal readonly ConfigEntry<int> Stack;

        internal WoodOffer(string prefab, string displayName, ConfigEntry<bool> enabled, ConfigEntry<int> price, ConfigEntry<int> stack)
        {
            Prefab = prefab;
            DisplayName = displayName;
            Enabled = enabled;
            Price = price;
            Stack = stack;
        }
    }
}
