/*
 * Tests a plugin that adds wood offers to the Haldor and Hildir traders and resolves the store's
 * selected row. The static constructor loads the plugin once, into a fresh temporary folder and
 * over a config file that already holds one value; every test then reads the same patched methods
 * and the shared Offers list. ByName runs the tests in method-name order, so each test that
 * changes an offer or ObjectDB puts the old value back before the next one reads it, and the test
 * that destroys the loader runs last.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using MaderasMercaderes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

/// <summary>
/// Sorts test cases by method name; the attribute below finds this class through the type name
/// string "ByName" in the test assembly.
/// </summary>
public sealed class ByName : ITestCaseOrderer
{
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : ITestCase => cases.OrderBy(c => c.TestMethod.Method.Name);
}

// The plugin is loaded once, over a config file that already stores one value; Unload_ runs last.
[TestCaseOrderer("ByName", "MaderasMercaderes.Tests")]
public sealed class PluginTests
{
    private const string Woods = "Wood x20 @10, FineWood x10 @20, RoundLog x10 @20, AncientBark x10 @25, YggdrasilWood x10 @45";
    /// <summary>
    /// This matches the path the plugin base class opens, and it is resolved against the temporary
    /// folder that the static constructor makes current.
    /// </summary>
    private const string ConfigPath = "BepInEx/config/" + MaderasMercaderesPlugin.PluginGuid + ".cfg";
    private static readonly GameObject Loader = new GameObject("BepInEx_Manager");
    /// <summary>
    /// Field initializers run before the static constructor body, so Awake has already set
    /// ObjectDB.instance when the item prefabs are added below.
    /// </summary>
    private static readonly ObjectDB Db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
    /// <summary>
    /// Going by the asserts below, Offers[0] is Wood and Offers[4] is YggdrasilWood.
    /// </summary>
    private static readonly List<WoodOffer> Offers = MaderasMercaderesPlugin.Offers;

    static PluginTests()
    {
        // A fresh temporary folder keeps a config file from an earlier run from being read.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        Directory.CreateDirectory("BepInEx/config");
        // Only the YggdrasilWood price is stored, so Bind must keep that value and add the other
        // fourteen keys.
        File.WriteAllText(ConfigPath, "[Ofertas]\nYggdrasilWood_Precio = 45\n");
        // Stone is a prefab with an ItemDrop that is not a wood, used for the traders' own rows.
        foreach (string prefab in new[] { "Wood", "FineWood", "RoundLog", "AncientBark", "YggdrasilWood", "Stone" })
            Db.m_items.Add(new GameObject(prefab).AddComponent<ItemDrop>().gameObject);
        // The stub's AddComponent calls Awake at once, so the plugin loads here, after ObjectDB is
        // filled and the config file exists.
        Loader.AddComponent<MaderasMercaderesPlugin>();
    }

    /// <summary>
    /// A price of 7 sets a trader's own rows apart from every wood offer.
    /// </summary>
    private static Trader.TradeItem Row(string prefab, int stack) =>
        new Trader.TradeItem { m_prefab = Db.GetItemPrefab(prefab).GetComponent<ItemDrop>(), m_stack = stack, m_price = 7 };

    private static Trader MakeTrader(string name, params Trader.TradeItem[] own)
    {
        Trader trader = new GameObject(name).AddComponent<Trader>();
        trader.m_items.AddRange(own);
        return trader;
    }

    private static string Rows(string trader, params Trader.TradeItem[] own) =>
        string.Join(", ", MakeTrader(trader, own).GetAvailableItems().Select(r => r.m_prefab.gameObject.name + " x" + r.m_stack + " @" + r.m_price));

    /// <summary>
    /// Traverse sets the private fields and calls the private, patched method, as the store window
    /// would.
    /// </summary>
    private static int SelectedIndex(Trader trader, Trader.TradeItem selected)
    {
        Traverse store = Traverse.Create(new GameObject("Store").AddComponent<StoreGui>());
        store.Field("m_trader").SetValue(trader);
        store.Field("m_selectedItem").SetValue(selected);
        return store.Method("GetSelectedItemIndex").GetValue<int>();
    }

    /// <summary>
    /// GetPatchInfo gives null for a method without patches, which yields an empty string here.
    /// </summary>
    private static string Owners<T>(string method) =>
        string.Join(", ", Harmony.GetPatchInfo(AccessTools.Method(typeof(T), method))?.Owners.ToArray() ?? []);

    [Fact]
    public void Load_WritesEachWoodsKeysAndPatchesTraderAndStore()
    {
        // For example "FineWood x10 @20" gives FineWood_Activar = True, FineWood_Precio = 20 and
        // FineWood_Cantidad = 10.
        IEnumerable<string> keys = Woods.Split(", ").Select(wood => wood.Split(' ')).SelectMany(w => new[]
            { w[0] + "_Activar = True", w[0] + "_Precio = " + w[2].Substring(1), w[0] + "_Cantidad = " + w[1].Substring(1) });
        string[] lines = File.ReadAllLines(ConfigPath);
        Assert.Equal("[Ofertas]", lines[0]);
        // Only key lines are compared, sorted, so the description comments and the key order do
        // not matter.
        Assert.Equal(keys.Order(), lines.Where(line => line.Contains(" = ")).Order());
        Assert.Equal(MaderasMercaderesPlugin.PluginGuid, Owners<Trader>("GetAvailableItems"));
        Assert.Equal(MaderasMercaderesPlugin.PluginGuid, Owners<StoreGui>("GetSelectedItemIndex"));
    }

    [Theory]
    [InlineData("Haldor(Clone)")]
    [InlineData("Hildir(Clone)")]
    public void Trader_HaldorAndHildirGetOwnRowsThenEnabledWoodsInOrder(string name) =>
        Assert.Equal("Stone x1 @7, " + Woods, Rows(name, Row("Stone", 1)));

    [Fact]
    public void Config_StoredValueWinsAndChangedValueShowsAtNextRequest()
    {
        // The 45 comes from the stored file, not from any default.
        Assert.EndsWith("YggdrasilWood x10 @45", Rows("Haldor(Clone)"));
        Offers[0].Price.Value = 33;
        Assert.StartsWith("Wood x20 @33,", Rows("Haldor(Clone)"));
        // The value is restored because Offers is shared with the tests that run later.
        Offers[0].Price.Value = 10;
    }

    [Fact]
    public void Buy_SelectedRowFromEarlierRequestResolvesToItsIndex()
    {
        Trader trader = MakeTrader("Haldor(Clone)");
        // This trader has no rows of its own, so index 3 is the AncientBark offer, taken from an
        // earlier call's list.
        Assert.Equal(3, SelectedIndex(trader, trader.GetAvailableItems()[3]));
    }

    [Fact]
    public void Trader_RulesOnOtherTraderSoldDisabledMissingItemlessAndBelowOne()
    {
        // Any other trader name gets only its own rows.
        Assert.Equal("Wood x2 @7", Rows("Vendedor(Clone)", Row("Wood", 2)));

        List<GameObject> items = Db.m_items;
        // RoundLog is missing from ObjectDB and AncientBark has no ItemDrop.
        Db.m_items = new List<GameObject> { items[0], items[1], new GameObject("AncientBark"), items[4] };
        Offers[0].Enabled.Value = false;
        Offers[4].Price.Value = 0;
        Offers[4].Stack.Value = -5;
        Assert.Equal("FineWood x5 @7, YggdrasilWood x1 @1", Rows("Haldor(Clone)", Row("FineWood", 5)));
        Db.m_items = items;
        Offers[0].Enabled.Value = true;
        Offers[4].Price.Value = 45;
        Offers[4].Stack.Value = 10;
    }

    [Fact]
    public void Store_MatchesPrefabAndStackThenPrefabElseLeavesLookupToGame()
    {
        Trader.TradeItem noPrefab = new Trader.TradeItem();
        // Each Row call makes a new object, so only noPrefab can be matched by reference.
        Trader trader = MakeTrader("Vendedor(Clone)", Row("Wood", 5), Row("Wood", 20), noPrefab);
        Assert.Equal(1, SelectedIndex(trader, Row("Wood", 20)));
        // No row has a stack of 99, so the match falls back to the first row with the same prefab.
        Assert.Equal(0, SelectedIndex(trader, Row("Wood", 99)));
        Assert.Equal(2, SelectedIndex(trader, noPrefab));
        // No FineWood row exists, and the game's own lookup returns -1.
        Assert.Equal(-1, SelectedIndex(trader, Row("FineWood", 20)));
    }

    [Fact]
    public void Unload_RemovesOwnPatchesAndLeavesOtherIdsPatches()
    {
        // Another mod's patch under a different id, so the test can check that unloading removes
        // only the plugin's own patches.
        new Harmony("otro.mod").Patch(AccessTools.Method(typeof(Trader), "GetAvailableItems"), postfix: new HarmonyMethod(typeof(PluginTests), nameof(OtherModPostfix)));
        // The stub's Destroy sends OnDestroy to the plugin component, which unpatches.
        Object.Destroy(Loader);
        Assert.Equal("otro.mod", Owners<Trader>("GetAvailableItems"));
        Assert.Equal("", Owners<StoreGui>("GetSelectedItemIndex"));
        // Without the plugin's patches, a trader with no rows of its own lists nothing.
        Assert.Equal("", Rows("Haldor(Clone)"));
    }

    private static void OtherModPostfix() { }
}
