// Stand-in for the community add-in base class: the host's three connection calls, and a registration
// written to the registry (Mono keeps it in files: ~/.mono/registry, or /etc/mono/registry as root).
using System;
using Microsoft.Win32;
using SolidEdgeFramework;

namespace SolidEdgeCommunity.AddIn
{
    public abstract class SolidEdgeAddIn
    {
        public abstract void OnConnection(SolidEdgeFramework.Application application, SeConnectMode ConnectMode, SolidEdgeFramework.AddIn AddInInstance);

        public abstract void OnConnectToEnvironment(SolidEdgeFramework.Environment environment, bool firstTime);

        public abstract void OnDisconnection(SeDisconnectMode DisconnectMode);

        static string ClassKey(Type t) => @"CLSID\" + t.GUID.ToString("B");

        public static void Register(Type t, string progId, string description, bool loadAtStartup, Guid[] categories)
        {
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(ClassKey(t)))
            {
                key.SetValue("", description);
                key.SetValue("AutoConnect", loadAtStartup ? 1 : 0);
                using (RegistryKey progIdKey = key.CreateSubKey("ProgID"))
                {
                    progIdKey.SetValue("", progId);
                }
                foreach (Guid category in categories)
                {
                    key.CreateSubKey(@"Implemented Categories\" + category.ToString("B")).Close();
                }
            }
        }

        public static void Unregister(Type t)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(ClassKey(t), false);
        }
    }
}
