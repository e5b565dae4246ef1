using System;

namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// Marks an effect with its code, its duration in seconds (0 for an instant effect) and the
    /// codes it can't run beside.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class EffectAttribute : Attribute
    {
        public EffectAttribute(string code)
            : this(code, 0f)
        {
        }

        public EffectAttribute(string code, float duration, params string[] conflicts)
        {
            Code = code;
            Duration = duration;
            Conflicts = conflicts;
        }

        /// <summary>An event effect is sent by the app for a platform event; nobody buys it.</summary>
        public EffectAttribute(string code, float duration, bool isEvent)
            : this(code, duration)
        {
            IsEvent = isEvent;
        }

        public string Code { get; }
        public float Duration { get; }
        public string[] Conflicts { get; }
        public bool IsEvent { get; }
    }
}
