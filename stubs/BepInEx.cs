// Stand-in for BepInEx, the loader that adds plug-ins to the game: the base class and the attribute that mark one.
namespace BepInEx
{
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour { }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class BepInPlugin : System.Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }
}
