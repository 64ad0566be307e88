/*
 * The tests check what the loaded plug-in changes in the game world built from content.jsonc: the
 * items and set effect in both ObjectDBs, recipes, food and damage values, a tamed creature clone,
 * a cooking conversion, creature drops, spirit resistance and shader replacement. Most tests only
 * read the shared world after Host.start has run. A few build a small object of their own and run
 * one plug-in step on it directly. The start test destroys the plug-in's manager, checks that its
 * patches are gone, and patches again so that later ObjectDB wakes still pass through the plug-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using LorleLia;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The example host starts the plug-in once in this process, with stubs' content, as the game runs it. The tests share
// that world and run one after another.
public class JobTests
{
    /// <summary>
    /// The plug-in's own assembly is the DLL handed to the host, so the patches and the tested
    /// classes come from the same code.
    /// </summary>
    static readonly (GameObject manager, ObjectDB menuDB, ObjectDB worldDB, ZNetScene scene, Object[] content) world =
        Host.start(typeof(Launch).Assembly.Location, Path.Combine(AppContext.BaseDirectory, "content.jsonc"));

    /// <summary>
    /// Each of these added items must appear once in both ObjectDBs and must end with the game's
    /// creature shader.
    /// </summary>
    static readonly string[] items = { "CultInsygnia", "CorruptedEitr", "FenringMeat", "FenringMeatCooked", "ArmorCultistChest", "ArmorCultistLegs", "CapeCultist", "CursedHand", "HelmetCultist" };

    /// <summary>
    /// GetPatchInfo gives null for a method without patches; the null-conditional then compares
    /// null with true and yields false, as it does when other owners patched it.
    /// </summary>
    static bool patched(MethodBase method) => Harmony.GetPatchInfo(method)?.Owners.Contains(Launch.PluginGUID) == true;

    [Fact]
    public void Start_loads_the_bundle_and_patches_until_destroyed()
    {
        MethodBase[] methods = { AccessTools.Method(typeof(ObjectDB), "Awake"), AccessTools.Method(typeof(ObjectDB), "CopyOtherDB"), AccessTools.Method(typeof(ZNetScene), "Awake") };
        Assert.NotNull(Launch.iconSpirit);
        // The container has to stay inactive in the hierarchy, so components on prefabs parked
        // under it never run Awake.
        Assert.False(Launch.PrefabContainer.activeInHierarchy);
        Assert.All(methods, method => Assert.True(patched(method)));

        // Destroying the manager runs the plug-in component's OnDestroy, and the test expects that
        // to unpatch all three methods.
        Object.Destroy(world.manager);
        Assert.DoesNotContain(methods, patched);
        // The other tests wake ObjectDBs through the patches.
        new Harmony(Launch.PluginGUID).PatchAll(typeof(Launch).Assembly);
    }

    [Fact]
    public void Items_and_the_set_effect_join_the_menu_and_world_ObjectDBs_once()
    {
        foreach (ObjectDB db in new[] { world.menuDB, world.worldDB })
        {
            // Assert.Single fails if an item was added twice, for example once through CopyOtherDB
            // and again through Awake. Assert.Same then checks that the hash lookup returns that
            // same prefab.
            Assert.All(items, name => Assert.Same(Assert.Single(db.m_items, item => item.name == name), db.GetItemPrefab(name)));
            // The cape's set effect has to be registered in the same DB, not only referenced by
            // the item.
            Assert.Contains(db.GetItemPrefab("CapeCultist").GetComponent<ItemDrop>().m_itemData.m_shared.m_setStatusEffect, db.m_StatusEffects);
        }
    }

    [Fact]
    public void An_ObjectDB_without_Amber_is_left_alone()
    {
        // Starting the holder inactive lets the lists be filled before Awake runs; SetActive(true)
        // then wakes this ObjectDB through the patched Awake.
        var holder = new GameObject("_NoAmber");
        holder.SetActive(false);
        ObjectDB db = holder.AddComponent<ObjectDB>();
        db.m_items = world.content.OfType<GameObject>().Where(o => o.GetComponent<ItemDrop>() != null && o.name != "Amber").ToList();
        db.m_recipes = world.content.OfType<Recipe>().ToList();
        holder.SetActive(true);

        Assert.Null(db.GetItemPrefab("CapeCultist"));
        // With Amber absent, the plug-in adds neither items nor recipes nor status effects, so the
        // recipes stay exactly the content's.
        Assert.Equal(world.content.OfType<Recipe>(), db.m_recipes);
        Assert.Empty(db.m_StatusEffects);
    }

    [Fact]
    public void Recipes_join_the_world_with_their_stations_and_requirements()
    {
        Recipe recipe(string name) => Assert.Single(world.worldDB.m_recipes, r => r.name == name);
        // Each requirement reads as item, amount, then amount per level: "JuteRed 4/2" means 4
        // JuteRed, plus 2 for each upgrade level.
        string[] requirements(Recipe r) => r.m_resources.Select(q => $"{q.m_resItem.name} {q.m_amount}/{q.m_amountPerLevel}").ToArray();
        foreach (string name in new[] { "ArmorCultistChest", "ArmorCultistLegs", "CapeCultist", "CursedHand", "HelmetCultist", "CultInsygnia" })
        {
            Recipe r = recipe("Recipe_" + name);
            // Every gear recipe makes one item at a level 2 workbench and is repaired at the
            // forge.
            Assert.Equal((name, 1, "piece_workbench", 2, "forge"), (r.m_item.name, r.m_amount, r.m_craftingStation.name, r.m_minStationLevel, r.m_repairStation.name));
        }
        Assert.Equal(new[] { "JuteRed 4/2", "WolfPelt 3/2", "CultInsygnia 5/3", "LeatherScraps 20/10" }, requirements(recipe("Recipe_ArmorCultistChest")));

        Recipe eitr = recipe("Recipe_CorruptedEitr");
        // CorruptedEitr is used up to make 3 Eitr at a level 1 mage table, and none of its
        // requirements grow with level.
        Assert.Equal(("Eitr", 3, "piece_magetable", 1), (eitr.m_item.name, eitr.m_amount, eitr.m_craftingStation.name, eitr.m_minStationLevel));
        Assert.Equal(new[] { "Thistle 2/0", "DragonTear 1/0", "CorruptedEitr 5/0" }, requirements(eitr));

        // The game's list lacks the plug-in's CorruptedEitr, which only the new-item list holds.
        List<GameObject> game = world.worldDB.m_items.Where(i => new[] { "Hammer", "Thistle", "DragonTear", "Eitr", "Wood" }.Contains(i.name)).ToList();
        // Building from scratch must give one recipe equal to the world's, which shows that the
        // ingredient comes from the new-item list.
        Recipe own = Assert.Single(new RecipeBuilder().createRecipes(game, new List<GameObject> { world.worldDB.GetItemPrefab("CorruptedEitr") }));
        Assert.Equal(requirements(eitr), requirements(own));
    }

    [Fact]
    public void Item_edits_set_food_values_and_spirit_damage()
    {
        ItemDrop.ItemData.SharedData shared(string name) => world.worldDB.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.m_shared;
        (float, float, float) food(string name) => (shared(name).m_food, shared(name).m_foodStamina, shared(name).m_foodEitr);
        // Each tuple is health, stamina, eitr.
        Assert.Equal((125f, 60f, 150f), food("SeekerAspic"));
        Assert.Equal((120f, 120f, 150f), food("YggdrasilPorridge"));
        Assert.Equal((110f, 80f, 150f), food("MagicallyStuffedShroom"));
        Assert.Equal((85f, 150f, 150f), food("MushroomOmelette"));

        Assert.Equal(25f, shared("draugr_sword").m_damages.m_spirit);
        Assert.Equal(10f, shared("skeleton_sword").m_damages.m_spirit);
        // stubs/content.jsonc gives skeleton_mace 40 blunt.
        Assert.Equal((20f, 60f), (shared("skeleton_mace").m_damages.m_spirit, shared("skeleton_mace").m_damages.m_blunt));
    }

    static GameObject prefab(string name) => Assert.Single(world.scene.m_prefabs, p => p.name == name);

    [Fact]
    public void Ulv_minion_is_a_tamed_fed_clone_that_the_staff_spawns()
    {
        GameObject minion = prefab("Ulv_minion"), ulv = prefab("Ulv");
        Tameable tameable = minion.GetComponent<Tameable>(), skeleton = prefab("Skeleton_Friendly").GetComponent<Tameable>();
        Assert.True(tameable.m_commandable && tameable.m_startsTamed);
        // The minion copies the friendly skeleton's taming values, and Assert.Same at the next
        // step shows the effect list object itself is shared.
        Assert.Equal((skeleton.m_fedDuration, skeleton.m_tamingTime, skeleton.m_levelUpOwnerSkill, skeleton.m_levelUpFactor),
            (tameable.m_fedDuration, tameable.m_tamingTime, tameable.m_levelUpOwnerSkill, tameable.m_levelUpFactor));
        Assert.Same(skeleton.m_petEffect, tameable.m_petEffect);
        Assert.Null(minion.GetComponent<CharacterDrop>());
        // The clone has its drops removed and 300 health, while the source Ulv below keeps 80
        // health, its drops and an empty food list.
        Assert.Equal(300f, minion.GetComponent<Humanoid>().m_health);
        Assert.Equal(12, minion.GetComponent<MonsterAI>().m_consumeItems.Count);
        // The staff's first spawn prefab must be the registered minion object itself, not a copy.
        Assert.Same(minion, prefab("staff_ulv_spawn").GetComponent<SpawnAbility>().m_spawnPrefab[0]);

        Assert.Equal(80f, ulv.GetComponent<Humanoid>().m_health);
        Assert.Empty(ulv.GetComponent<MonsterAI>().m_consumeItems);
        Assert.NotNull(ulv.GetComponent<CharacterDrop>());
    }

    [Fact]
    public void The_iron_cooking_station_cooks_FenringMeat()
    {
        CookingStation.ItemConversion conversion = Assert.Single(prefab("piece_cookingstation_iron").GetComponent<CookingStation>().m_conversion);
        // One conversion turns FenringMeat into FenringMeatCooked in 40 seconds.
        Assert.Equal(("FenringMeat", "FenringMeatCooked", 40f), (conversion.m_from.name, conversion.m_to.name, conversion.m_cookTime));
    }

    [Fact]
    public void Creatures_drop_the_plugins_resources_or_else_Wood()
    {
        CharacterDrop.Drop drop = Assert.Single(prefab("Fenring_Cultist").GetComponent<CharacterDrop>().m_drops, d => d.m_prefab.name == "CorruptedEitr");
        // Two to five CorruptedEitr at a 0.7 chance, not scaled by creature level.
        Assert.Equal((2, 5, 0.7f, false), (drop.m_amountMin, drop.m_amountMax, drop.m_chance, drop.m_levelMultiplier));

        var ulv = new GameObject("Ulv");
        ulv.AddComponent<MonsterAI>();
        CharacterDrop drops = ulv.AddComponent<CharacterDrop>();
        var wood = new GameObject("Wood");
        var scene = new List<GameObject> { ulv, wood };
        // This scene has no plug-in resources, only Wood, so all three drops given to the new Ulv
        // must fall back to that Wood object.
        new MonsterManager().setupMonsters(scene, scene);
        Assert.Equal(3, drops.m_drops.Count);
        Assert.All(drops.m_drops, d => Assert.Same(wood, d.m_prefab));
    }

    [Fact]
    public void Creatures_immune_to_spirit_become_resistant_and_others_stay()
    {
        // Fenring ends Resistant and Draugr stays Weak, since changeSpiritResistance rewrites only
        // an Immune setting.
        Assert.Equal(HitData.DamageModifier.Resistant, prefab("Fenring").GetComponent<Humanoid>().m_damageModifiers.m_spirit);
        Assert.Equal(HitData.DamageModifier.Weak, prefab("Draugr").GetComponent<Humanoid>().m_damageModifiers.m_spirit);
    }

    [Fact]
    public void The_bundles_shaders_become_the_games()
    {
        // Reads the shader of the first material on the first MeshRenderer found in the prefab or
        // its children.
        string shader(string name) => prefab(name).GetComponentsInChildren<MeshRenderer>()[0].sharedMaterials[0].shader.name;
        Assert.All(items, name => Assert.Equal("Custom/Creature", shader(name)));
        Assert.Equal("Particles/Standard Unlit2", shader("staff_ulv_spawn"));

        var missing = new Shader { name = "Brivovel/Missing" };
        var thing = new GameObject("thing");
        thing.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material { shader = missing }, new Material { shader = new Shader { name = "Brivovel/Standard Surface" } } };
        TextWriter console = Console.Out;
        var log = new StringWriter();
        // Debug writes to Console, so redirecting Console.Out captures the warning about the
        // shader it cannot find; the old writer is restored right after the call.
        Console.SetOut(log);
        new ShaderReplacment().ReplaceShadersInObject(thing);
        Console.SetOut(console);
        // A shader that cannot be matched stays the same object, while one with a known name is
        // swapped for the game's shader.
        Assert.Same(missing, thing.GetComponent<MeshRenderer>().sharedMaterials[0].shader);
        Assert.Equal("Particles/Standard Surface2", thing.GetComponent<MeshRenderer>().sharedMaterials[1].shader.name);
        Assert.Contains("Shader not found Custom/Missing", log.ToString());
    }
}
