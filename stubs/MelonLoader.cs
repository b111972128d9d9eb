// Stand-in for MelonLoader.dll, the mod loader's assembly, which this machine lacks. It holds
// only what the mod and the host's part call: the mod's callbacks do nothing until overridden,
// and the logger writes each line to the console, tagged with the mod's name.
using System;
using System.Reflection;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            SystemType = type;
            Name = name;
        }

        public Type SystemType { get; }
        public string Name { get; }
    }

    public abstract class MelonMod
    {
        private MelonLogger.Instance logger;

        public MelonLogger.Instance LoggerInstance => logger ??= new MelonLogger.Instance(
            GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>()?.Name ?? GetType().Name);

        public virtual void OnInitializeMelon() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnFixedUpdate() { }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string name;

            public Instance(string name)
            {
                this.name = name;
            }

            public void Msg(string txt) => Console.WriteLine($"[{name}] {txt}");
            public void Warning(string txt) => Console.WriteLine($"[{name}] [WARNING] {txt}");
        }
    }
}
