// Stand-in for Zenject (the game's dependency injection): containers that hand out bound instances.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class DiContainer
    {
        private readonly Dictionary<Type, object> m_instances = new Dictionary<Type, object>();

        public void BindInstance<T>(T instance)
        {
            m_instances[typeof(T)] = instance;
        }

        /// <summary>The bound instance, or null when nothing is bound to T.</summary>
        public T TryResolve<T>() where T : class
        {
            return m_instances.TryGetValue(typeof(T), out object found) ? (T)found : null;
        }
    }

    /// <summary>The container of one loaded scene.</summary>
    public class SceneContext : UnityEngine.MonoBehaviour
    {
        public DiContainer Container { get; } = new DiContainer();
    }

    /// <summary>The container that lives across scenes.</summary>
    public class ProjectContext
    {
        public static bool HasInstance => Instance != null;
        public static ProjectContext Instance { get; internal set; }

        public DiContainer Container { get; } = new DiContainer();
    }
}
