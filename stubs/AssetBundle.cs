// Stand-in for Unity's AssetBundle. A bundle here is one plain text file: JSON, comments allowed, one entry an asset,
// keyed by its path and named by the path's file name without extension. An entry maps type names to field values:
// component types make a GameObject, with its children by name under "children"; any other type (StatusEffect,
// Recipe, Sprite, Material) is that asset itself. A string in a field of an engine type names another asset of the
// same bundle, and a Shader field takes a shader's name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            // A missing file or malformed text throws here. Unity's LoadFromFile returns null
            // instead and logs an error.
            using (FileStream stream = File.OpenRead(path))
                return LoadFromStream(stream);
        }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            // Fields are filled once every asset exists, so that an entry may name one that comes after it.
            var fields = new List<(object target, JsonElement values)>();
            foreach (JsonProperty entry in JsonDocument.Parse(stream, options).RootElement.EnumerateObject())
                bundle.assets[entry.Name] = create(Path.GetFileNameWithoutExtension(entry.Name), entry.Value, fields);
            foreach ((object target, JsonElement values) in fields)
                bundle.fill(target, values);
            return bundle;
        }

        public T LoadAsset<T>(string path) where T : Object => assets.TryGetValue(path, out Object asset) ? asset as T : null;

        public Object[] LoadAllAssets() => assets.Values.ToArray();

        static Object create(string name, JsonElement entry, List<(object, JsonElement)> fields)
        {
            var gameObject = new GameObject(name);
            foreach (JsonProperty part in entry.EnumerateObject())
            {
                if (part.Name == "children")
                {
                    foreach (JsonProperty child in part.Value.EnumerateObject())
                        ((GameObject)create(child.Name, child.Value, fields)).transform.setParent(gameObject.transform);
                    continue;
                }
                Type type = typeof(Object).Assembly.GetTypes().First(t => t.Name == part.Name && t.IsSubclassOf(typeof(Object)));
                if (!type.IsSubclassOf(typeof(Component)))
                {
                    var asset = (Object)Activator.CreateInstance(type);
                    asset.name = name;
                    fields.Add((asset, part.Value));
                    return asset;
                }
                fields.Add((gameObject.attach((Component)Activator.CreateInstance(type)), part.Value));
            }
            return gameObject;
        }

        void fill(object target, JsonElement values)
        {
            foreach (JsonProperty value in values.EnumerateObject())
            {
                FieldInfo field = target.GetType().GetField(value.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                field.SetValue(target, read(value.Value, field.FieldType, field.GetValue(target)));
            }
        }

        object read(JsonElement value, Type type, object current)
        {
            if (value.ValueKind == JsonValueKind.Null)
                return null;
            if (type == typeof(string))
                return value.GetString();
            if (type == typeof(bool))
                return value.GetBoolean();
            if (type.IsEnum)
                return Enum.Parse(type, value.GetString());
            if (type.IsPrimitive)
                return Convert.ChangeType(value.GetDouble(), type);
            if (type == typeof(Shader))
                return Shader.named(value.GetString());
            if (type.IsSubclassOf(typeof(Object)))
            {
                Object asset = assets.Values.First(a => a.name == value.GetString());
                return type.IsSubclassOf(typeof(Component)) ? ((GameObject)asset).GetComponent(type) : asset;
            }
            if (type.IsArray)
            {
                object[] items = value.EnumerateArray().Select(item => read(item, type.GetElementType(), null)).ToArray();
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            if (current is IList list)
            {
                list.Clear();
                foreach (JsonElement item in value.EnumerateArray())
                    list.Add(read(item, type.GetGenericArguments()[0], null));
                return list;
            }
            current = current ?? Activator.CreateInstance(type);
            fill(current, value);
            return current;
        }

        // Writes assets in this format, each under its name, followed by the materials and other assets that are no
        // GameObject that they point at.
        internal static string toText(IEnumerable<Object> assets)
        {
            var entries = assets.ToList();
            var text = new MemoryStream();
            using (var writer = new Utf8JsonWriter(text, new JsonWriterOptions { Indented = true }))
            {
                writer.WriteStartObject();
                for (int i = 0; i < entries.Count; i++)
                {
                    writer.WritePropertyName(entries[i].name);
                    writeEntry(writer, entries[i], entries);
                }
                writer.WriteEndObject();
            }
            return Encoding.UTF8.GetString(text.ToArray());
        }

        static void writeEntry(Utf8JsonWriter writer, Object asset, List<Object> entries)
        {
            writer.WriteStartObject();
            if (asset is GameObject gameObject)
            {
                foreach (Component component in gameObject.components)
                {
                    writer.WritePropertyName(component.GetType().Name);
                    writeFields(writer, component, entries);
                }
                if (gameObject.transform.children.Count > 0)
                {
                    writer.WriteStartObject("children");
                    foreach (Transform child in gameObject.transform.children)
                    {
                        writer.WritePropertyName(child.name);
                        writeEntry(writer, child.gameObject, entries);
                    }
                    writer.WriteEndObject();
                }
            }
            else
            {
                writer.WritePropertyName(asset.GetType().Name);
                writeFields(writer, asset, entries);
            }
            writer.WriteEndObject();
        }

        static void writeFields(Utf8JsonWriter writer, object target, List<Object> entries)
        {
            writer.WriteStartObject();
            foreach (FieldInfo field in fieldsOf(target.GetType()))
            {
                writer.WritePropertyName(field.Name);
                write(writer, field.GetValue(target), entries);
            }
            writer.WriteEndObject();
        }

        static void write(Utf8JsonWriter writer, object value, List<Object> entries)
        {
            switch (value)
            {
                case null:
                    writer.WriteNullValue();
                    break;
                case Object asset:
                    if (!(asset is GameObject || asset is Component || asset is Shader || entries.Contains(asset)))
                        entries.Add(asset);
                    writer.WriteStringValue(asset.name);
                    break;
                case string text:
                    writer.WriteStringValue(text);
                    break;
                case bool flag:
                    writer.WriteBooleanValue(flag);
                    break;
                case int number:
                    writer.WriteNumberValue(number);
                    break;
                case float number:
                    writer.WriteNumberValue(number);
                    break;
                case Enum choice:
                    writer.WriteStringValue(choice.ToString());
                    break;
                case IEnumerable items:
                    writer.WriteStartArray();
                    foreach (object item in items)
                        write(writer, item, entries);
                    writer.WriteEndArray();
                    break;
                default:
                    writeFields(writer, value, entries);
                    break;
            }
        }
    }
}
