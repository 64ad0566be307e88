// The example host: does the loader's part (BepInEx) and the game's part that the plug-in needs, and no more.
// Usage: Stubs <plug-in DLL> [--content <bundle file>] [name ...]
// It prints each named prefab, item, recipe or status effect as the world holds it, in the bundle format, with the
// materials and status effects that they point at; with no names, the names of all that the plug-in added to the
// world's ObjectDB and ZNetScene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Host
{
    public static (GameObject manager, ObjectDB menuDB, ObjectDB worldDB, ZNetScene scene, Object[] content) start(string plugin, string contentFile)
    {
        // The loader adds each plug-in class of the DLL to its active manager object.
        var manager = new GameObject("BepInEx_Manager");
        foreach (Type type in Assembly.LoadFrom(plugin).GetTypes())
            if (type.GetCustomAttribute<BepInPlugin>() is BepInPlugin info)
            {
                Debug.Log("Loading [" + info.Name + " " + info.Version + "]");
                manager.AddComponent(type);
            }

        // The game builds its ObjectDB and ZNetScene from its content, on an object that is woken later.
        Object[] content = AssetBundle.LoadFromFile(contentFile).LoadAllAssets();
        List<GameObject> prefabs = content.OfType<GameObject>().ToList();
        var world = new GameObject("_GameMain");
        world.SetActive(false);
        ZNetScene scene = world.AddComponent<ZNetScene>();
        scene.m_prefabs = prefabs;
        ObjectDB worldDB = world.AddComponent<ObjectDB>();
        worldDB.m_items = prefabs.Where(prefab => prefab.GetComponent<ItemDrop>() != null).ToList();
        worldDB.m_recipes = content.OfType<Recipe>().ToList();
        worldDB.m_StatusEffects = content.OfType<StatusEffect>().ToList();

        // The main menu's ObjectDB wakes empty and copies the game's; then the world wakes.
        ObjectDB menuDB = new GameObject("_MainMenu").AddComponent<ObjectDB>();
        menuDB.CopyOtherDB(worldDB);
        world.SetActive(true);
        return (manager, menuDB, worldDB, scene, content);
    }

    public static void Main(string[] args)
    {
        List<string> names = args.Skip(1).ToList();
        string contentFile = Path.Combine(AppContext.BaseDirectory, "content.jsonc");
        int option = names.IndexOf("--content");
        if (option >= 0)
        {
            contentFile = names[option + 1];
            names.RemoveRange(option, 2);
        }

        var game = start(args[0], contentFile);
        List<Object> world = new IEnumerable<Object>[] { game.scene.m_prefabs, game.worldDB.m_items, game.worldDB.m_recipes, game.worldDB.m_StatusEffects }
            .SelectMany(objects => objects).Distinct().ToList();
        if (names.Count == 0)
        {
            Console.WriteLine("Added to the world:");
            foreach (Object added in world.Except(game.content))
                Console.WriteLine(added.name);
        }
        var shown = new List<Object>();
        foreach (string name in names)
        {
            Object found = world.FirstOrDefault(obj => obj.name == name);
            if (found)
                shown.Add(found);
            else
                Console.WriteLine(name + " is not in the world");
        }
        if (shown.Count > 0)
            Console.WriteLine(AssetBundle.toText(shown));
        // The game quits.
        Object.Destroy(game.manager);
    }
}
