// Stand-in for the host platform's service container and its services: messages (errors and
// advisories kept and handed to the host), resource managers (the host's labels are plain English;
// a mode's catalog is read from its catalog assembly), application container and state manager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using Agilent.SA.Application;

namespace Agilent.SA.InstInterfaces
{
    /// <summary>
    /// Services are stored under the exact type argument of Register, one per type, and a locked
    /// lookup gives null when nothing was registered for that type. MessageService adds each
    /// message to Posted before it raises MessagePosted, and it also keeps advisories in
    /// ActiveAdvisories until they are cleared. When the catalog file is missing, a resource
    /// manager from SAResourceManagerFactory gives every key back unchanged.
    /// ApplicationContainer.SwitchTo calls the Pre sinks, then sets CurrentApplication, then calls
    /// the Post sinks, and each sink hears only the event type it was advised for.
    /// </summary>
    public static class InstrumentServiceProvider
    {
        private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();
        public static T GetService<T>() where T : class
        {
            lock (Services) return Services.TryGetValue(typeof(T), out object s) ? (T)s : null;
        }
        public static void Register<T>(T service) where T : class { lock (Services) Services[typeof(T)] = service; }
        public static void Clear() { lock (Services) Services.Clear(); }
    }

    public enum ScpiStatusNumber
    {
        SettingsConflict = -221,
        IllegalParameterValue = -224,
        DataOutOfRange = -222,
        MsgSCPIinvalidInApp = -230,
        ValueClippedToMin = 18,
    }

    public class PostedMessage
    {
        public PostedMessage(bool isError, int number, string text) { IsError = isError; Number = number; Text = text; }
        public bool IsError { get; }
        public int Number { get; }
        public string Text { get; }
        public override string ToString()
        {
            return IsError ? "ERROR " + Number.ToString(CultureInfo.InvariantCulture) + ",\"" + Text + "\"" : "ADVISORY " + Text;
        }
    }

    public interface IMessageService
    {
        void PostErrorMsg(ScpiStatusNumber number, string message);
        void PostAdvisoryMsg(string message);
        void ClearAdvisoryMsg(string message);
    }

    /// <summary>Keeps every message posted and tells the host as each one comes.</summary>
    public class MessageService : IMessageService
    {
        public List<PostedMessage> Posted { get; } = new List<PostedMessage>();
        public List<string> ActiveAdvisories { get; } = new List<string>();
        public event Action<PostedMessage> MessagePosted;

        public void PostErrorMsg(ScpiStatusNumber number, string message) { Post(new PostedMessage(true, (int)number, message)); }
        public void PostError(int number, string message) { Post(new PostedMessage(true, number, message)); }
        public void PostAdvisoryMsg(string message) { ActiveAdvisories.Add(message); Post(new PostedMessage(false, 0, message)); }
        public void ClearAdvisoryMsg(string message) { ActiveAdvisories.Remove(message); }

        private void Post(PostedMessage message)
        {
            lock (Posted) Posted.Add(message);
            MessagePosted?.Invoke(message);
        }
    }

    public interface ISAResourceManager
    {
        string GetMessage(string key);
    }

    public interface ISAResourceManagerFactory
    {
        ISAResourceManager CreateResourceManager(string name, string catalogPath);
        ISAResourceManager GetResourceManager(string name);
    }

    /// <summary>Resource managers by application name. A catalog assembly holds a "Messages"
    /// resource table; a missing key gives the key itself back.</summary>
    public class SAResourceManagerFactory : ISAResourceManagerFactory
    {
        private class CatalogManager : ISAResourceManager
        {
            private readonly ResourceManager _resources;
            public CatalogManager(ResourceManager resources) { _resources = resources; }
            public string GetMessage(string key) { return _resources?.GetString(key, CultureInfo.InvariantCulture) ?? key; }
        }

        private readonly Dictionary<string, ISAResourceManager> _managers = new Dictionary<string, ISAResourceManager>();

        public ISAResourceManager CreateResourceManager(string name, string catalogPath)
        {
            ResourceManager resources = null;
            if (File.Exists(catalogPath))
                resources = new ResourceManager("Messages", Assembly.LoadFrom(catalogPath));
            return _managers[name] = new CatalogManager(resources);
        }

        public ISAResourceManager GetResourceManager(string name)
        {
            return _managers.TryGetValue(name, out ISAResourceManager m) ? m : null;
        }
    }

    public enum ContainerEventType { ApplicationLoaded, ApplicationRemoved, PreApplicationSwitched, PostApplicationSwitched }

    public class ContainerEventArgs : EventArgs { }

    public interface IApplicationContainerEvents
    {
        void OnApplicationLoaded(object sender, ContainerEventArgs args);
        void OnApplicationRemoved(object sender, ContainerEventArgs args);
        void PreApplicationSwitched(object sender, ContainerEventArgs args);
        void PostApplicationSwitched(object sender, ContainerEventArgs args);
    }

    public interface IApplicationContainer
    {
        object CurrentApplication { get; }
        void Advise(IApplicationContainerEvents sink, ContainerEventType type);
    }

    /// <summary>Holds the one application the host runs and tells advised sinks of switches.</summary>
    public class ApplicationContainer : IApplicationContainer
    {
        private readonly List<KeyValuePair<IApplicationContainerEvents, ContainerEventType>> _sinks = new List<KeyValuePair<IApplicationContainerEvents, ContainerEventType>>();
        public object CurrentApplication { get; set; }
        public void Advise(IApplicationContainerEvents sink, ContainerEventType type) { _sinks.Add(new KeyValuePair<IApplicationContainerEvents, ContainerEventType>(sink, type)); }

        /// <summary>Makes the application current again, as a mode switch back to it does.</summary>
        public void SwitchTo(object application)
        {
            foreach (var s in _sinks.ToArray()) if (s.Value == ContainerEventType.PreApplicationSwitched) s.Key.PreApplicationSwitched(this, new ContainerEventArgs());
            CurrentApplication = application;
            foreach (var s in _sinks.ToArray()) if (s.Value == ContainerEventType.PostApplicationSwitched) s.Key.PostApplicationSwitched(this, new ContainerEventArgs());
        }
    }

    public enum PresetType { Mode, ModeRestore, Ieee }

    public interface IStateManager
    {
        void Preset(PresetType type);
    }

    public interface ISystemApplication { }
}
