/*
 * Adjusts stats on a fixed set of existing items and builds crafting recipes for added items.
 * createRecipes is the entry point. It stores the existing and added item lists that FindItem
 * searches, applies the food and spirit-damage edits, and reads the Hammer's build pieces to find
 * crafting stations. It then creates one recipe per matching added item, plus a fixed eitr recipe.
 * Every private helper relies on the fields that createRecipes sets first.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace LorleLia {

    public class RecipeBuilder {
        /// <summary>
        /// Build pieces taken from the Hammer item in createRecipes. Station lookups in
        /// createResources and createCorruptedEitrRecipe read this, so it is null until
        /// createRecipes has run.
        /// </summary>
        List<GameObject> pieces;
        /// <summary>
        /// Existing items. FindItem searches this first, and it is also the only place the Wood
        /// fallback is taken from.
        /// </summary>
        List<GameObject> items;
        /// <summary>
        /// Added items. FindItem searches this second; createRecipes scans it for names in
        /// toRecipe.
        /// </summary>
        List<GameObject> newItems;

        /// <summary>
        /// Only added items whose names appear here get a recipe, and createResources has a case
        /// for each of these six names.
        /// </summary>
        string[] toRecipe = new string[] { "ArmorCultistChest", "ArmorCultistLegs", "CapeCultist", "CursedHand", "HelmetCultist", "CultInsygnia" };
        /// <summary>
        /// Each name here has a matching case in CheckStats; a name added without a case is looked
        /// up but left unchanged.
        /// </summary>
        string[] itemEditNames = new string[] { "SeekerAspic", "YggdrasilPorridge", "MagicallyStuffedShroom", "MushroomOmelette", "draugr_sword", "draugr_bow", "draugr_axe", "skeleton_bow", "skeleton_mace", "skeleton_sword2", "skeleton_bow2", "skeleton_sword", "imp_fireball_attack", "Ghost_attack", "gd_king_shoot", "Greydwarf_shaman_attack", "GoblinKing_Beam", "GoblinShaman_attack_fireball" };

        public List<Recipe> recipes;

        private void editItems() {
            foreach(string itemName in itemEditNames) {
                // FindItem returns Wood rather than null for a missing name, so this warning only
                // fires when Wood is also absent.
                GameObject item = FindItem(itemName);
                if(item == null) {
                    Debug.LogWarning("Could not find: " + itemName);
                }
                else {
                    CheckStats(item);
                }
            }
        }

        private void CheckStats(GameObject gameObject) {
            // The switch uses the object's own name, not the requested one. A Wood substitute for
            // a missing "SeekerAspic" therefore falls to default and nothing is edited.
            switch (gameObject.name) {
                case "SeekerAspic":
                    editFoodStat(gameObject, 125, 60, 150);
                    break;
                case "YggdrasilPorridge":
                    editFoodStat(gameObject, 120, 120, 150);
                    break;
                case "MagicallyStuffedShroom":
                    editFoodStat(gameObject, 110, 80, 150);
                    break;
                case "MushroomOmelette":
                    editFoodStat(gameObject, 85, 150, 150);
                    break;
                case "draugr_sword":
                    editSpiritDamageStat(gameObject, 25);
                    break;
                case "draugr_bow":
                    editSpiritDamageStat(gameObject, 15);
                    break;
                case "draugr_axe":
                    editSpiritDamageStat(gameObject, 15);
                    break;
                case "skeleton_bow":
                case "skeleton_sword":
                case "Ghost_attack":
                    editSpiritDamageStat(gameObject, 10);
                    break;
                case "skeleton_bow2":
                case "skeleton_mace":
                case "skeleton_sword2":
                case "gd_king_shoot":
                case "Greydwarf_shaman_attack":
                case "GoblinKing_Beam":
                case "GoblinShaman_attack_fireball":
                    editSpiritDamageStat(gameObject, 20);
                    break;
                case "imp_fireball_attack":
                    editSpiritDamageStat(gameObject, 10);
                    break;
                default:
                    break;
            }
        }

        private void editSpiritDamageStat(GameObject gameObject, int spiritDamage) {
            var gItemComponent = gameObject.GetComponent<ItemDrop>();
            // Spirit damage is replaced outright. For example, draugr_sword gets exactly 25
            // whatever it had before.
            gItemComponent.m_itemData.m_shared.m_damages.m_spirit = spiritDamage;
            // Only these two names also gain blunt damage, and it is added rather than set.
            // skeleton_mace gets spirit 20 and blunt +20, and each further call raises blunt
            // again.
            if (gameObject.name == "skeleton_mace" || gameObject.name == "imp_fireball_attack")
                gItemComponent.m_itemData.m_shared.m_damages.m_blunt += spiritDamage;
        }

        private void editFoodStat(GameObject gameObject, int hp, int stam, int eitr) {
            // The object must carry an ItemDrop, or the next line throws.
            var gItemComponent = gameObject.GetComponent<ItemDrop>();
            // All three food values are overwritten in the order health, stamina, eitr.
            // SeekerAspic, for example, becomes 125, 60, 150.
            gItemComponent.m_itemData.m_shared.m_food = hp;
            gItemComponent.m_itemData.m_shared.m_foodStamina = stam;
            gItemComponent.m_itemData.m_shared.m_foodEitr = eitr;
        }


        public List<Recipe> createRecipes(List<GameObject> items, List<GameObject> newItems) {
            // Both lists must be stored before editItems, because FindItem reads these fields.
            this.items = items;
            this.newItems = newItems;
            editItems();
            // This throws if no item is named Hammer; every later station lookup depends on this
            // list.
            pieces = items.Find(x => x.name == "Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces;
            List<Recipe> newRecipes = new List<Recipe>();
            CraftingStation forge = pieces.Find(x => x.name == "forge").GetComponent<CraftingStation>();
            // Forge and level 3 are only starting values. createResources replaces the crafting
            // station and level for every name in toRecipe, so forge survives only as the repair
            // station.
            int forgeLevel = 3;
            Recipe newRecipe;
            foreach (GameObject gameObject in newItems) {
                if (toRecipe.Contains(gameObject.name)) {
                    newRecipe = ScriptableObject.CreateInstance<Recipe>();
                    newRecipe.m_craftingStation = forge;
                    newRecipe.m_repairStation = forge;
                    newRecipe.m_minStationLevel = forgeLevel;
                    // Returns the same recipe object after filling in its name, output item and
                    // requirements.
                    newRecipe = createResources(gameObject, newRecipe);
                    newRecipes.Add(newRecipe);
                }
            }

            // Added unconditionally, so the result always ends with this recipe, even when no
            // added item matched.
            newRecipes.Add(createCorruptedEitrRecipe());

            return newRecipes;
        }

        private Recipe createCorruptedEitrRecipe() {
            Recipe corruptedEitrRecipe = ScriptableObject.CreateInstance<Recipe>();
            // FindStation yields null if piece_magetable is not among the Hammer's pieces.
            corruptedEitrRecipe.m_craftingStation = FindStation(pieces, "piece_magetable");
            corruptedEitrRecipe.name = "Recipe_CorruptedEitr";
            corruptedEitrRecipe.m_repairStation = corruptedEitrRecipe.m_craftingStation;
            corruptedEitrRecipe.m_enabled = true;
            // One craft yields 3 of the output item, at station level 1.
            corruptedEitrRecipe.m_amount = 3;
            corruptedEitrRecipe.m_minStationLevel = 1;
            corruptedEitrRecipe.m_item = FindItem("Eitr").GetComponent<ItemDrop>();

            List<Piece.Requirement> reqs_c = new List<Piece.Requirement>();
            reqs_c.Add(createReq("Thistle", 2, 0));
            reqs_c.Add(createReq("DragonTear", 1, 0));
            reqs_c.Add(createReq("CorruptedEitr", 5, 0));
            corruptedEitrRecipe.m_resources = reqs_c.ToArray();

            return corruptedEitrRecipe;
        }

        private Recipe createResources(GameObject item, Recipe newRecipe) {
            // For example, "CapeCultist" becomes "Recipe_CapeCultist".
            newRecipe.name = "Recipe_" + item.name;
            newRecipe.m_item = item.GetComponent<ItemDrop>();
            newRecipe.m_amount = 1;
            newRecipe.m_enabled = true;
            List<Piece.Requirement> reqs = new List<Piece.Requirement>();
            // Looked up on every call, and null if the workbench piece is missing.
            CraftingStation workbench = FindStation(pieces, "piece_workbench");
            switch (item.name) {
                case "ArmorCultistChest":
                    newRecipe.m_craftingStation = workbench;
                    newRecipe.m_minStationLevel = 2;
                    reqs.Add(createReq("JuteRed", 4, 2));
                    reqs.Add(createReq("WolfPelt", 3, 2));
                    reqs.Add(createReq("CultInsygnia", 5, 3));
                    reqs.Add(createReq("LeatherScraps", 20, 10));
                    break;
                case "ArmorCultistLegs":
                    newRecipe.m_craftingStation = workbench;
                    newRecipe.m_minStationLevel = 2;
                    reqs.Add(createReq("JuteRed", 4, 2));
                    reqs.Add(createReq("CultInsygnia", 5, 1));
                    reqs.Add(createReq("WolfPelt", 5, 2));
                    reqs.Add(createReq("LeatherScraps", 20, 10));
                    break;
                case "CapeCultist":
                    newRecipe.m_craftingStation = workbench;
                    newRecipe.m_minStationLevel = 2;
                    reqs.Add(createReq("JuteRed", 3, 3));
                    reqs.Add(createReq("WolfPelt", 5, 2));
                    reqs.Add(createReq("LeatherScraps", 0, 12));
                    reqs.Add(createReq("TrophyUlv", 2, 1));
                    break;
                case "CursedHand":
                    newRecipe.m_craftingStation = workbench;
                    newRecipe.m_minStationLevel = 2;
                    reqs.Add(createReq("CorruptedEitr", 4, 2));
                    reqs.Add(createReq("CultInsygnia", 2, 1));
                    reqs.Add(createReq("TrophyFenring", 1, 1));
                    reqs.Add(createReq("TrophyUlv", 2, 1));
                    break;
                case "CultInsygnia":
                    newRecipe.m_craftingStation = workbench;
                    newRecipe.m_minStationLevel = 2;
                    reqs.Add(createReq("WolfClaw", 2, 0));
                    reqs.Add(createReq("WolfFang", 2, 0));
                    reqs.Add(createReq("Iron", 2, 0));
                    reqs.Add(createReq("WolfHairBundle", 1, 0));
                    break;
                case "HelmetCultist":
                    newRecipe.m_craftingStation = workbench;
                    newRecipe.m_minStationLevel = 2;
                    reqs.Add(createReq("TrophyCultist", 1, 1));
                    reqs.Add(createReq("JuteRed", 3, 2));
                    reqs.Add(createReq("CultInsygnia", 2, 1));
                    reqs.Add(createReq("CorruptedEitr", 4, 2));
                    break;
                // Reached only for names outside toRecipe. The recipe then keeps its forge
                // settings and gets an empty requirement array.
                default:
                    break;
            }
            // Requirements end up in the order they were added above.
            newRecipe.m_resources = reqs.ToArray();
            return newRecipe;
        }

        /// <summary>
        /// The lookup goes through FindItem, so the plug-in's own items in newItems are found too.
        /// m_recover lets the materials be returned when the item is taken apart.
        /// </summary>
        private Piece.Requirement createReq(string name, int amount, int amountPerLevel) {
            Piece.Requirement req = new Piece.Requirement();
            req.m_recover = true;
            // A missing ingredient becomes Wood through FindItem. If Wood is also missing,
            // GetComponent on null throws here.
            req.m_resItem = FindItem(name).GetComponent<ItemDrop>();
            req.m_amount = amount;
            req.m_amountPerLevel = amountPerLevel;
            return req;
        }

        private GameObject FindItem(string name) {
            // The order is existing items, then added items, then Wood. A name present in both
            // lists resolves to the existing item.
            GameObject item = items.Find(x => x.name == name);
            if (item == null) {
                item = newItems.Find(x => x.name == name);
                if (item != null) {
                    return item;
                }
                else {
                    Debug.LogWarning("Item Not Found - " + name + ", Replaced With Wood");
                    // Returns null if Wood itself is not in items.
                    return items.Find(x => x.name == "Wood");
                }
            }
            else if (item != null) {
                return item;
            }
            else {
                Debug.LogWarning("Item Not Found - " + name + ", Replaced With Wood");
                return items.Find(x => x.name == "Wood");
            }

        }
        private CraftingStation FindStation(List<GameObject> list, string name) {
            // Matches the first object with this exact name. Returns null when none matches, and
            // callers store that null as a station.
            GameObject obj = list.Find(x => x.name == name);
            if (obj != null) {
                return obj.GetComponent<CraftingStation>();
            }
            else {
                return null;
            }
        }


    }



}
