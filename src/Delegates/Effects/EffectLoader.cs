/*
 * Scans the plugin's own assembly once and makes one instance of each concrete Effect subclass
 * that carries an EffectAttribute. It fills two dictionaries keyed by the attribute's code, which
 * the Scheduler reads for the effect and its duration and conflicts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// Builds one instance of every effect class in the plugin, keyed by its code.
    /// </summary>
    public class EffectLoader
    {
        public EffectLoader(PriroTiaMod mod, NetworkClient client)
        {
            foreach (Type type in typeof(Effect).Assembly.GetTypes())
            {
                EffectAttribute info = type.GetCustomAttribute<EffectAttribute>();
                if (info == null || type.IsAbstract || !typeof(Effect).IsAssignableFrom(type))
                {
                    continue;
                }

                // Each effect needs a constructor taking a PriroTiaMod and a NetworkClient. A
                // later class with the same code replaces an earlier one in both dictionaries.
                Effects[info.Code] = (Effect)Activator.CreateInstance(type, mod, client);
                Attributes[info.Code] = info;
            }
        }

        public Dictionary<string, Effect> Effects { get; } = new Dictionary<string, Effect>();
        public Dictionary<string, EffectAttribute> Attributes { get; } = new Dictionary<string, EffectAttribute>();
    }
}
