/*
 * Loads an embedded asset bundle when the plugin starts and keeps its item, armor and effect
 * prefabs in static lists. Harmony patches then register those prefabs with the game's item
 * database and network scene. Awake builds an inactive holder object, loads the bundle and applies
 * the patches in that order, so the lists are filled before any patched game method runs. The
 * ObjectDB postfixes add the cape's set status effect, the item prefabs and, on Awake, the built
 * recipes. The ZNetScene prefix builds a tame wolf clone, points the spawn effect at it, swaps
 * shaders, registers prefabs, adds a cooking conversion and passes the scene's prefab list to
 * MonsterManager.
 */
using BepInEx;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;


namespace LorleLia
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Launch : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID also names the Harmony instance, so OnDestroy's UnpatchAll removes only patches
        /// made under this id.
        /// </summary>
        public const string PluginGUID = "brivovel.beldevio.LorleLia";
        public const string PluginName = "LorleLia";
        public const string PluginVersion = "1.0.4";
        /// <summary>
        /// Matched by suffix against the assembly's manifest resource names, so exactly one
        /// embedded resource may end with this text or the Single call throws.
        /// </summary>
        const string bundleName = "cultistset";
        static AssetBundle assetBundle;
        public static GameObject RootObject;
        public static GameObject PrefabContainer;
        /// <summary>
        /// Each name is loaded from the same asset folder as name plus ".prefab" and appended to
        /// prefabs after the resource items.
        /// </summary>
        private static readonly string[] prefabNames =
        {
            "ArmorCultistChest",
            "ArmorCultistLegs",
            "CapeCultist", 
            "CursedHand", 
            "HelmetCultist", 

        };
        /// <summary>
        /// Loaded before the armor names, so these come first in prefabs; setIronHook later looks
        /// up both meats by name in the scene list, which works only once they are registered
        /// there.
        /// </summary>
        private static readonly string[] resourceNames =
        {
            "CultInsygnia",
            "CorruptedEitr",
            "FenringMeat",
            "FenringMeatCooked"

        };
        /// <summary>
        /// Kept apart from prefabs: these go into ZNetScene's list but never into ObjectDB, since
        /// AddNewPrefab is only called on prefabs.
        /// </summary>
        private static readonly string[] vfxNames =
        {
            "staff_ulv_spawn"
        };
        /// <summary>
        /// Shared by both ObjectDB postfixes and the ZNetScene prefix; each entry needs an
        /// ItemDrop, or AddNewPrefab logs an error and skips it.
        /// </summary>
        private static List<GameObject> prefabs = new List<GameObject>();
        private static List<GameObject> buildPieces = new List<GameObject>();
        private static List<GameObject> vfxList = new List<GameObject>();
        /// <summary>
        /// LoadPrefabs fills this with the cape's set status effect, the only entry added in this
        /// code.
        /// </summary>
        private static List<StatusEffect> statusEffects = new List<StatusEffect>();
        public static RecipeBuilder recipeBuilder = new RecipeBuilder();
        public static MonsterManager monsterManager = new MonsterManager();
        public static ShaderReplacment shaderReplacment = new ShaderReplacment();
        public static List<Recipe> recipes = new List<Recipe>();
        public static Sprite iconSpirit = null;
        /// <summary>
        /// Creates an empty prefab container to hold various game objects for cloning purposes. The container itself is a child of an
        /// empty root game object.
        /// </summary>
        public static void createPrefabContainer()
        {
            RootObject = new GameObject("_ValheimReforgedRoot");
            // Keeps the root and everything under it alive across scene loads, so clones made once
            // stay available.
            UnityEngine.Object.DontDestroyOnLoad(RootObject);
            PrefabContainer = new GameObject("Prefabs");
            PrefabContainer.transform.parent = RootObject.transform;
            // Because the container is inactive, objects instantiated under it stay inactive in
            // the hierarchy even after their own SetActive(true), which lets clones act as prefabs
            // without running in the world.
            PrefabContainer.SetActive(false);
        }

        /// <summary>
        /// Copies source under the inactive container, renames it, copies materials over from the
        /// source by renderer name, and then sets the clone's own active flag. Its Awake does not
        /// run here, because the parent stays inactive.
        /// </summary>
        public static GameObject cloneMe(GameObject source, string name)
        {

            var newSet = UnityEngine.Object.Instantiate(source, Launch.PrefabContainer.transform);

            newSet.name = name;
            newSet = fixMaterials(newSet, source);
            newSet.SetActive(true);
            return newSet;
        }

        /// <summary>
        /// Pairs renderers by GameObject name: each source renderer gives its shared materials to
        /// the first clone renderer with the same name. Clone renderers without a namesake keep
        /// what Instantiate gave them.
        /// </summary>
        public static GameObject fixMaterials(GameObject clone, GameObject source)
        {
            MeshRenderer[] sourceRenderers = source.GetComponentsInChildren<MeshRenderer>();
            MeshRenderer[] cloneRenderers = clone.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer sr in sourceRenderers)
            {
                foreach (MeshRenderer cr in cloneRenderers)
                {
                    if (sr.name == cr.name)
                    {
                        cr.materials = sr.sharedMaterials;
                        // After this assignment the clone renderer refers to the same material
                        // assets as the source renderer.
                        cr.sharedMaterials = sr.sharedMaterials;
                        break;
                    }
                }
            }
            return clone;

        }
        private readonly Harmony harmony = new Harmony(PluginGUID);
        private void Awake()
        {
            init();

        }

        /// <summary>
        /// Order matters: the container must exist before anything is cloned, and the static lists
        /// must be filled before PatchAll enables the patches that read them.
        /// </summary>
        private void init()
        {
            createPrefabContainer();
            LoadAllAssetBundles();
            harmony.PatchAll();
        }

        private void OnDestroy()
        {
            harmony.UnpatchAll(harmony.Id);
        }

        /// <summary>
        /// Runs after CopyOtherDB and re-adds the status effects and item prefabs, but unlike the
        /// Awake postfix it adds no recipes.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        public static class Object_CopyOtherDB_Path
        {

            public static void Postfix()
            {
                // Returns without doing anything until the database holds items, recipes and
                // Amber; see IsObjectDBValid.
                if (!IsObjectDBValid()) return;

                foreach (var stat in statusEffects)
                {
                    AddStatus(stat);
                }

                foreach (var newPrefab in prefabs)
                {
                    AddNewPrefab(newPrefab);
                }
            }
        }
        
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        public static class Object_Awake_Path
        {
            public static void Postfix()
            {
                if (!IsObjectDBValid()) return;
               
                foreach (var stat in statusEffects)
                {
                    AddStatus(stat);
                }

                foreach (var newPrefab in prefabs)
                {
                    AddNewPrefab(newPrefab);
                }
               
                // Built after the prefabs are registered, from the database's item list, which now
                // contains them, and from the plugin's own list.
                recipes.AddRange(recipeBuilder.createRecipes(ObjectDB.instance.m_items, prefabs));
                
                foreach (Recipe newRecipe in recipes)
                {
                    AddRecipe(newRecipe);
                }
            }
        }

        /// <summary>
        /// As a Prefix this edits m_prefabs before the original Awake body runs.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        public static class ZNetScene_Awake_Path
        {
            public static void Prefix(ZNetScene __instance)
            {
                if (__instance == null)
                    return;

                // Built first because the spawn effect's first slot is pointed at it next; Ulv,
                // Skeleton_Friendly and the listed meats must already be in m_prefabs.
                GameObject ulvMinion = createUlvMInion(__instance);
                

                GameObject vfx_Ulv = vfxList.Find(x => x.name == "staff_ulv_spawn");
                // Writes slot 0 on the loaded vfx prefab itself, so spawns made from this effect
                // use the tame clone.
                vfx_Ulv.GetComponent<SpawnAbility>().m_spawnPrefab[0] = ulvMinion;
                // The game's shaders are loaded by now, so the bundle's own shaders are swapped for
                // them before the vfx and prefabs join the scene.
                shaderReplacment.findShadersByName();
                foreach (GameObject newPrefab in vfxList.Concat(Launch.prefabs))
                    shaderReplacment.ReplaceShadersInObject(newPrefab);
                // The name checks stop a later scene Awake from adding the same prefab a second
                // time.
                foreach (GameObject newPrefab in vfxList)
                    if (!__instance.m_prefabs.Find(x => x.name == newPrefab.name))
                        __instance.m_prefabs.Add(newPrefab);

                foreach (GameObject newPrefab in Launch.prefabs)
                    if (!__instance.m_prefabs.Find(x => x.name == newPrefab.name))
                        __instance.m_prefabs.Add(newPrefab);
                // Must run after the loops above, because it looks up FenringMeat and
                // FenringMeatCooked in m_prefabs.
                setIronHook(__instance);
                // The scene list now holds the new items, so loot entries can resolve CultInsygnia
                // and CorruptedEitr by name.
                monsterManager.setupMonsters(__instance.m_prefabs, __instance.m_prefabs);
                

            }
        }

        public static void LoadAllAssetBundles()
        {
            assetBundle = GetAssetBundleFromResources(bundleName);
            LoadPrefabs(assetBundle);
        }

        /// <summary>
        /// Single throws InvalidOperationException when no resource name, or more than one, ends
        /// with filename.
        /// </summary>
        public static AssetBundle GetAssetBundleFromResources(string filename)
        {
            var execAssembly = Assembly.GetExecutingAssembly();

            var resourceName = execAssembly.GetManifestResourceNames().Single(str => str.EndsWith(filename));

            using (var stream = execAssembly.GetManifestResourceStream(resourceName))
            {
                return AssetBundle.LoadFromStream(stream);
            }
        }

        /// <summary>
        /// Loads the icon, then the vfx, then the resource items, then the armor. LoadAsset returns
        /// null for a path that is not in the bundle, so a wrong name fails at SetActive with a
        /// NullReferenceException.
        /// </summary>
        private static void LoadPrefabs(AssetBundle assetBundle)
        {
            iconSpirit = assetBundle.LoadAsset<Sprite>("Assets/Custom/BrivovelFenringCultist/ico/spiritburn1.png");
            foreach (string vfxName in vfxNames)
            {
                GameObject newVFX = assetBundle.LoadAsset<GameObject>("Assets/Custom/BrivovelFenringCultist/" + vfxName + ".prefab");
                // This activates the bundle asset itself, so the registered prefab starts active.
                newVFX.SetActive(true);
                vfxList.Add(newVFX);
            }
            foreach (string resourceName in resourceNames)
            {
                GameObject newResource = assetBundle.LoadAsset<GameObject>("Assets/Custom/BrivovelFenringCultist/" + resourceName + ".prefab");
                newResource.SetActive(true);
                prefabs.Add(newResource);
            }
            foreach (string prefabName in prefabNames)
            {
                GameObject newPrefab = assetBundle.LoadAsset<GameObject>("Assets/Custom/BrivovelFenringCultist/" + prefabName + ".prefab");
                newPrefab.SetActive(true);
                prefabs.Add(newPrefab);
            }
            // Requires CapeCultist to have loaded with an ItemDrop; a cape without a set effect
            // adds null, which AddStatus later logs as an error.
            ItemDrop capeComponent = prefabs.Find(x => x.name == "CapeCultist").GetComponent<ItemDrop>();
            statusEffects.Add(capeComponent.m_itemData.m_shared.m_setStatusEffect);
           
        }
       

       

        /// <summary>
        /// Adds a 40-second FenringMeat to FenringMeatCooked conversion to the iron cooking station
        /// prefab. The Exists check on the raw item keeps repeated scene Awakes from adding it
        /// again. Both item lookups run before the station check, so both items must be in the list
        /// even when the station is absent.
        /// </summary>
        public static void setIronHook(ZNetScene zNetScene)
        {
            GameObject cooking = zNetScene.m_prefabs.Find(x => x.name == "piece_cookingstation_iron");
            CookingStation.ItemConversion itemConversion = new CookingStation.ItemConversion();
            itemConversion.m_from = zNetScene.m_prefabs.Find(x => x.name == "FenringMeat").GetComponent<ItemDrop>();
            itemConversion.m_to = zNetScene.m_prefabs.Find(x => x.name == "FenringMeatCooked").GetComponent<ItemDrop>();
            itemConversion.m_cookTime = 40f;
            if (cooking)
            {
                CookingStation cookingStation = cooking.GetComponent<CookingStation>();
                if (!cookingStation.m_conversion.Exists(x => x.m_from == itemConversion.m_from))
                    cookingStation.m_conversion.Add(itemConversion);
            }
        }

        /// <summary>
        /// Appends the named item's ItemDrop to the creature's food list; a name that is not in the
        /// list throws a NullReferenceException.
        /// </summary>
        public static void addConsumeFood(MonsterAI monsterAI, ZNetScene __instance, String name)
        {

             monsterAI.m_consumeItems.Add(__instance.m_prefabs.Find(x => x.name == name).GetComponent<ItemDrop>());

        }

        /// <summary>
        /// Clones Ulv as Ulv_minion, gives it twelve meats as food and 300 health, adds a Tameable
        /// whose settings come from Skeleton_Friendly, removes its loot component and adds it to
        /// the scene list.
        /// </summary>
        public static GameObject createUlvMInion(ZNetScene __instance)
        {
            GameObject ulv = __instance.m_prefabs.Find(x => x.name == "Ulv");
            GameObject ulvMinion = cloneMe(ulv, "Ulv_minion");
            GameObject skMinion = __instance.m_prefabs.Find(x => x.name == "Skeleton_Friendly");
            // These food and health changes target the clone only; the wild Ulv stays as the
            // game made it.
            MonsterAI ulvMonsterAI = ulvMinion.GetComponent<MonsterAI>();
            addConsumeFood(ulvMonsterAI, __instance, "BugMeat");
            addConsumeFood(ulvMonsterAI, __instance, "ChickenMeat");
            addConsumeFood(ulvMonsterAI, __instance, "CookedBugMeat");
            addConsumeFood(ulvMonsterAI, __instance, "CookedChickenMeat");
            addConsumeFood(ulvMonsterAI, __instance, "CookedDeerMeat");
            addConsumeFood(ulvMonsterAI, __instance, "CookedMeat");
            addConsumeFood(ulvMonsterAI, __instance, "DeerMeat");
            addConsumeFood(ulvMonsterAI, __instance, "CookedWolfMeat");
            addConsumeFood(ulvMonsterAI, __instance, "CookedHareMeat");
            addConsumeFood(ulvMonsterAI, __instance, "CookedLoxMeat");
            addConsumeFood(ulvMonsterAI, __instance, "HareMeat");
            addConsumeFood(ulvMonsterAI, __instance, "LoxMeat");
            ulvMinion.GetComponent<Humanoid>().m_health = 300f;

            // Starts tamed and commandable, so spawned copies are tame from the start and accept
            // commands.
            Tameable ulvTameable = ulvMinion.AddComponent<Tameable>();
            Tameable skTameable = skMinion.GetComponent<Tameable>();
            ulvTameable.m_commandable = true;
            ulvTameable.m_startsTamed = true;
            // Feeding, effect, unsummon and skill settings are copied field by field from the
            // friendly skeleton's Tameable, so the two summons share these values.
            ulvTameable.m_fedDuration = skTameable.m_fedDuration;
            ulvTameable.m_petEffect = skTameable.m_petEffect;
            ulvTameable.m_sootheEffect = skTameable.m_sootheEffect;
            ulvTameable.m_tamedEffect = skTameable.m_tamedEffect;
            ulvTameable.m_unsummonDistance = skTameable.m_unsummonDistance;
            ulvTameable.m_unSummonEffect = skTameable.m_unSummonEffect;
            ulvTameable.m_tamingTime = skTameable.m_tamingTime;
            ulvTameable.m_unsummonOnOwnerLogoutSeconds = skTameable.m_unsummonOnOwnerLogoutSeconds;
            ulvTameable.m_levelUpOwnerSkill = skTameable.m_levelUpOwnerSkill;
            ulvTameable.m_levelUpFactor = skTameable.m_levelUpFactor;

            // Unity's Destroy takes effect at the end of the frame, so the component still exists
            // while the rest of this scene Awake runs.
            UnityEngine.Object.Destroy(ulvMinion.GetComponent<CharacterDrop>());
            // Added without a name check; the caller also stores this same object in the spawn
            // effect.
            __instance.m_prefabs.Add(ulvMinion);

            return ulvMinion;
        }

        /// <summary>
        /// Passes only when the database exists, has items and recipes, and resolves Amber by name.
        /// </summary>
        private static bool IsObjectDBValid()
        {
            return ObjectDB.instance != null && ObjectDB.instance.m_items.Count != 0 && ObjectDB.instance.m_recipes.Count != 0 && ObjectDB.instance.GetItemPrefab("Amber") != null;
        }

        private static void AddRecipe(Recipe recipe)
        {
            // Removing every recipe with the same name first leaves one copy per name in ObjectDB,
            // even when the same recipe is added again.
            var removed = ObjectDB.instance.m_recipes.RemoveAll(x => x.name == recipe.name);
            if (removed > 0)
            {
                Debug.Log(string.Format("Recipe ({0}): {1} instances removed.", recipe.name, removed));
            }
            ObjectDB.instance.m_recipes.Add(recipe);
            Debug.Log("Recipe (" + recipe.name + ") " + " added.");
        }

        /// <summary>
        /// Adds the prefab to the public item list and to the private hash map, keyed by the stable
        /// hash of its name. A prefab whose name already resolves through GetItemPrefab is skipped
        /// with a warning, so both postfixes can run without adding it twice.
        /// </summary>
        private static void AddNewPrefab(GameObject newPrefab)
        {
            ItemDrop itemDrop = newPrefab.GetComponent<ItemDrop>();
            if (itemDrop != null)
            {
                if (ObjectDB.instance.GetItemPrefab(newPrefab.name) == null)
                {
                    ObjectDB.instance.m_items.Add(newPrefab);
                    // The private field is read by reflection; if GetField finds no such field it
                    // returns null, and this line throws.
                    var m_itemByHash = (Dictionary<int, GameObject>)typeof(ObjectDB).GetField("m_itemByHash", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ObjectDB.instance);
                    m_itemByHash[newPrefab.name.GetStableHashCode()] = newPrefab;
                    Debug.Log(newPrefab.name + " - Added to the Game");
                }
                else
                {
                    Debug.LogWarning(newPrefab.name + " - ItemDrop already exists");
                }
            }
            else
            {
                Debug.LogError(newPrefab.name + " - ItemDrop not found on prefab");
            }
        }

        private static void AddStatus(StatusEffect status)
        {
            if (!IsObjectDBValid()) return;
            if (status != null)
            {
                // GetStatusEffect looks effects up by the stable hash of their name, so an effect
                // that is already registered is not added again.
                if (ObjectDB.instance.GetStatusEffect(status.name.GetStableHashCode()) == null)
                {
                    ObjectDB.instance.m_StatusEffects.Add(status);
                    Debug.Log(status.name + " - Status Added to the Game");
                }
            }
            else
            {
                // A null entry here comes from a cape with no set status effect assigned.
                Debug.LogError("Status not found");
            }

        }
    }


}
