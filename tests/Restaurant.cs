using System;
using System.IO;
using System.Threading;
using Resto.Front.Api.InMemory;

namespace Plugin.Tests
{
    /// <summary>A small restaurant on the in-memory iikoFront, with the plug-in loaded as the host loads it.</summary>
    internal sealed class Restaurant : IDisposable
    {
        public readonly string Configs = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly InMemoryFront Front;
        public readonly InMemoryFront.User Anna, Boris;
        public readonly EntryPoint Plugin;

        /// <param name="configuration">The inner XML of zanoza_config.xml; none: no file.</param>
        public Restaurant(string configuration = null)
        {
            Directory.CreateDirectory(Configs);
            if (configuration != null)
                File.WriteAllText(Path.Combine(Configs, "zanoza_config.xml"), $"<PluginConfiguration>{configuration}</PluginConfiguration>");

            Front = new InMemoryFront(Configs);
            Front.CurrentUser = Anna = Front.AddUser("Anna", "1", true, "Waiter");
            Boris = Front.AddUser("Boris", "2", true, "Waiter", "Barman");
            Front.AddUser("Gleb", "3", false, "Waiter");
            Front.AddUser("Plugin", new App.Services.GeneralConstantsService().IikoUserPin, false);
            Front.AddProductGroup("Bar", "Latte");
            Front.AddProductGroup("Kitchen", "Borscht");
            Plugin = new EntryPoint();
        }

        /// <summary>Waits for the plug-in, which handles an order change a second after it.</summary>
        public static void Settle() => Thread.Sleep(2500);

        public void Dispose()
        {
            Plugin.Dispose();
            Directory.Delete(Configs, true);
        }
    }
}
