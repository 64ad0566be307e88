/*
 * Adds loot entries to three wolf-type monsters and applies a resistance step to each monster in a
 * prefab list that has a Humanoid. setupMonsters must run first: it stores the two lists and picks
 * out the prefabs that carry MonsterAI, and the later steps read these fields. Loot items are
 * resolved by name through FindItem, which tries the first list, then the second, then falls back
 * to Wood.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LorleLia
{
    public partial class MonsterManager
    {
        private List<GameObject> monsters;
        private List<GameObject> list;
        private List<GameObject> newItemList;

        /// <summary>
        /// A null list only logs a warning and leaves the stored fields as they were, so nothing is
        /// changed.
        /// </summary>
        public void setupMonsters(List<GameObject> list, List<GameObject> newItemList)
        {
            if (list == null)
            {
                
                Debug.LogWarning("I DID NOT FOUND PREFAB LIST!");
            }
            else
            {
                this.list = list;
                this.newItemList = newItemList;
                this.monsters = list.FindAll(x => x.GetComponent<MonsterAI>() != null);
                if (this.monsters == null)
                {
                    Debug.LogWarning("I DID NOT FOUND ANY MONSTERS!");
                    return;
                }
                // Drops are changed before resistances, and both steps read this.monsters.
                changeMonsterDrops();
                changeMonsterResistance();
            }
        }
        /// <summary>
        /// These fields are not used. changeMonsterDrops uses its own local names array.
        /// </summary>
        private string[] names = new string[0];
        private string[] thiefName = new string[]
         {
            "Greyling",
            "Greydwarf",
            "Greydwarf_Elite",
            "Draugr",
            "Draugr_Elite",
            "Draugr_Ranged",
            "Skeleton",
            "Skeleton_NoArcher",
            "Skeleton_Poison",
            "Forsaken",
            "GoblinBrute",
            "GoblinArcher",
            "Goblin",
            "GoblinShaman"
         };


        /// <summary>
        /// A monster name that is not found is skipped without a warning.
        /// </summary>
        private void changeMonsterDrops()
        {
            string[] names = new string[]
            {
                    "Ulv",
                    "Fenring",
                    "Fenring_Cultist"
            };

            foreach (string name in names)
            {
                GameObject monster = this.monsters.Find(x => x.name == name);
                if (monster != null)
                    monsterLootChange(monster);
            }

        }

        /// <summary>
        /// Each call gives item, minimum, maximum and chance; for example Fenring_Cultist gets 2 to
        /// 5 CorruptedEitr at chance 0.70. Names not in the switch are left unchanged.
        /// </summary>
        private void monsterLootChange(GameObject monster)
        {
            switch (monster.name)
            {

                case "Ulv":
                    addItemToLootTable(monster, "FenringMeat", 1, 1, 0.15f);
                    addItemToLootTable(monster, "WolfHairBundle", 1, 1, 0.25f);
                    addItemToLootTable(monster, "WolfClaw", 1, 1, 0.15f);
                    break;
                case "Fenring":
                    addItemToLootTable(monster, "FenringMeat", 1, 1, 0.33f);
                    addItemToLootTable(monster, "CultInsygnia", 1, 1, 0.05f);
                    addItemToLootTable(monster, "CorruptedEitr", 1, 2, 0.15f);
                    addItemToLootTable(monster, "WolfHairBundle", 1, 1, 0.20f);
                    addItemToLootTable(monster, "WolfClaw", 1, 1, 0.20f);
                    break;
                case "Fenring_Cultist":
                    addItemToLootTable(monster, "FenringMeat", 1, 1, 0.33f);
                    addItemToLootTable(monster, "CorruptedEitr", 2, 5, 0.70f);
                    addItemToLootTable(monster, "CultInsygnia", 1, 2, 0.10f);
                    addItemToLootTable(monster, "WolfHairBundle", 1, 1, 0.20f);
                    break;
            }
        }

        /// <summary>
        /// Requires a CharacterDrop on the monster. Each call appends a new entry without checking
        /// for an existing drop of the same item, and m_levelMultiplier is turned off on every
        /// added entry.
        /// </summary>
        private void addItemToLootTable(GameObject monster, string itemName, int amountMin, int amountMax, float chance)
        {
            CharacterDrop characterDrop = monster.GetComponent<CharacterDrop>();
            CharacterDrop.Drop drop = new CharacterDrop.Drop();
            drop.m_amountMin = amountMin;
            drop.m_amountMax = amountMax;
            drop.m_chance = chance;
            drop.m_levelMultiplier = false;
            drop.m_prefab = this.FindItem(itemName);
            characterDrop.m_drops.Add(drop);
        }

        private void changeMonsterResistance()
        {
            foreach (var monster in monsters)
            {
                Humanoid humanoid = monster.GetComponent<Humanoid>();
                if (humanoid != null)
                    changeResistanceForException(humanoid);
            }
        }

        /// <summary>
        /// Searches the primary list, then newItemList, then returns Wood from the primary list
        /// with a warning; if Wood is also absent the result is null. For example, CultInsygnia
        /// resolves from the scene list once the plugin has registered it there.
        /// </summary>
        private GameObject FindItem(string name)
        {
            GameObject element = this.list.Find(x => x.name == name);
            if (element == null)
            {
                element = this.newItemList.Find(x => x.name == name);
                if (element != null)
                    return element;
                Debug.LogWarning("Item Not Found - " + name + ", Replaced With Wood");
                return this.list.Find(x => x.name == "Wood");
            }
            if (element != null)
                return element;
            Debug.LogWarning("Item Not Found - " + name + ", Replaced With Wood");
            return this.list.Find(x => x.name == "Wood");
        }

        /// <summary>
        /// Returns null only when even the Wood fallback is missing; otherwise it returns the
        /// object's CraftingStation component, which is null when the object has none.
        /// </summary>
        private CraftingStation FindStation(string name)
        {
            GameObject gameObject = this.FindItem(name);
            if (gameObject != null)
                return gameObject.GetComponent<CraftingStation>();
            return null;
        }

        private void changeResistanceForException(Humanoid humanoid)
        {
            changeSpiritResistance(humanoid);
        }

    }
}
